using System.Threading.Tasks;

namespace Caltavio.VidSeg.Contracts.Reciprocity;

/// <summary>
/// Images cross this interface only as RefVar handles. Handles returned by LoadFile and
/// MakeDifference are released through Dispose.
/// </summary>
public interface IProcessHandler
{
    /// <summary>
    /// 경로를 통해 파일을 불러옵니다.
    /// </summary>
    /// <param name="path">파일 경로</param>
    /// <param name="outputVariableName">파일 명칭</param>
    /// <returns>변수 명칭</returns>
    Task<RefVar<RBitmap>> LoadFile(string path, string outputVariableName = null);

    /// <summary>
    /// 진행률을 보고합니다.
    /// </summary>
    /// <param name="progress">진행률 (0.0 ~ 1.0)</param>
    Task ReportProgress(double progress);

    /// <summary>
    /// 두 이미지의 차분 이미지를 생성합니다.
    /// </summary>
    /// <param name="a">이전 또는 현재 이미지</param>
    /// <param name="b">이후 또는 이전 이미지</param>
    /// <returns>차분 이미지 변수</returns>
    Task<RefVar<RBitmap>> MakeDifference(RefVar<RBitmap> a, RefVar<RBitmap> b, string outputVariableName = null);

    /// <summary>
    /// 이미지 내의 흰색 픽셀 수를 계산합니다.
    /// </summary>
    /// <param name="image">이미지 변수 명칭</param>
    /// <returns>흰색 픽셀 수</returns>
    Task<int> CountWhite(RefVar<RBitmap> image);

    /// <summary>
    /// 두 이미지의 유사도를 PHash로 계산합니다.
    /// </summary>
    /// <param name="a">첫 번째 이미지</param>
    /// <param name="b">두 번째 이미지</param>
    /// <returns>유사도 값</returns>
    Task<double> PHashSimilarity(RefVar<RBitmap> a, RefVar<RBitmap> b);
    /// <summary>
    /// 지정된 이미지를 해제합니다.
    /// </summary>
    /// <param name="obj">이미지 변수 명칭</param>
    Task Dispose(RefVar<RBitmap> obj);
    /// <summary>
    /// 한 변수의 값을 다른 변수에 대입합니다.
    /// </summary>
    Task Assign(RefVar<RBitmap> a, RefVar<RBitmap> b);
}
