using Caltavio.VidSeg.Client.Native.SharedEntity;
using Caltavio.VidSeg.Contracts.Reciprocity;
using System.Linq;

namespace Caltavio.VidSeg.Client.Data
{
    /// <summary>
    /// <code>PresetData</code> holds all default presets.
    /// </summary>
    public static class PresetData
    {
        /// <summary>
        /// Default presets array.
        /// </summary>
        public static PresetEntity[] Defaults { get; } = new[]
        {
            new PresetEntity
            {
                Name = "默认",
                Description = "适合绝大部分的vlog、电影、电视、动画片等类型的视频。",
                Parameters = new ImageProcessParameters
                (
                    Granularity: GranularityEnum.Coarse,
                    MinSeparation: 5000,
                    MaxOutToIn: 10,
                    MaxSuggestion: 100,
                    Threshold: 80,
                    UseOrbDiff: false,
                    MinDurationInMs: 5000
                )
            },
            new PresetEntity
            {
                Name = "PPT",
                Description = "重点提取视频中的PPT画面。适用于网课、发布会等以播放PPT为主要内容的视频。",
                Parameters = new ImageProcessParameters
                (
                    Granularity: GranularityEnum.Fine,
                    MinSeparation: 1000,
                    MaxOutToIn: 3,
                    MaxSuggestion: 50,
                    Threshold: 85,
                    UseOrbDiff: true,
                    MinDurationInMs: 3000
                )
            },

            new PresetEntity
            {
                Name = "定点拍摄",
                Description = "适合使用了稳定器、三脚架拍摄的视频，将自动合并大量的重复画面。分出来的段落较多，备选图少。",
                Parameters = new ImageProcessParameters
                (
                    Granularity: GranularityEnum.Middle,
                    MinSeparation: 3000,
                    MaxOutToIn: 20,
                    MaxSuggestion: 80,
                    Threshold: 80,
                    UseOrbDiff: true,
                    MinDurationInMs: 500
                )
            },

            new PresetEntity
            {
                Name = "手持拍摄",
                Description = "适合转换手持拍摄的视频，会排除抖动带来的误判。分出来的段落少，备选图多。但不会合并相似图片。",
                Parameters = new ImageProcessParameters
                (
                    Granularity: GranularityEnum.Coarse,
                    MinSeparation: 5000,
                    MaxOutToIn: 30,
                    MaxSuggestion: 120,
                    Threshold: 80,
                    UseOrbDiff: false,
                    MinDurationInMs: 3000
                )
            },

            new PresetEntity
            {
                Name = "图片轮转",
                Description = "适合转换“连续静态图片播放”类型的的视频。",
                Parameters = new ImageProcessParameters
                (
                    Granularity: GranularityEnum.Middle,
                    MinSeparation: 1000,
                    MaxOutToIn: 3,
                    MaxSuggestion: 15,
                    Threshold: 85,
                    UseOrbDiff: true,
                    MinDurationInMs: 500
                )
            },
        };

        /// <summary>
        /// Default parameters.
        /// </summary>
        public static ImageProcessParameters Default { get; } = Defaults.First().Parameters;
    }
}
