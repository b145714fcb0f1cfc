/*
 * Names typed variables by string; RBitmap is an empty marker type that satisfies RefVar's
 * constraint.
 */
using System.Diagnostics;
using System.Threading;

namespace Caltavio.VidSeg.Contracts.Reciprocity;

[DebuggerDisplay("{Name}")]
public class RefVar<T> where T : IRefVarTypeBase
{
    private static long count;
    public string Name { get; }

    public RefVar(string name = null, bool isIdAppend = false)
    {
        // With no name or with isIdAppend, a shared counter adds a suffix; a null name gives "_1"
        // on the first such call.
        if (isIdAppend || string.IsNullOrEmpty(name))
        {
            // Interlocked.Increment gives each concurrent caller a distinct id.
            long id = Interlocked.Increment(ref count);
            Name = $"{name}_{id}";
        }
        else
        {
            Name = name;
        }
    }
}

public interface IRefVarTypeBase
{
}

public class RBitmap : IRefVarTypeBase
{
}
