/*
 * Supplies the five built-in image-processing presets that the ListPresets command returns, along
 * with a shortcut to the parameters of the first one. Each preset pairs a display name and a
 * description with an ImageProcessParameters set. In every preset the thresholds keep
 * sameTypeMaxDifference below similarTypeMaxDifference, which is below differentTypeMinDifference
 * (for example 10 < 100 < 5000 in the first preset). The presets that combine same frames
 * (isSameCombined true) sample at AtMost300ms or AtMost1s. The two presets that stay KeyframeOnly
 * do not combine. C# runs static property initializers in the order they appear, which is why
 * Defaults must be declared before Default. If the order were reversed, Defaults would still be
 * null when First() ran, and the type initializer would fail.
 */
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
                // This entry comes first on purpose, because Default reads Defaults.First().
                // Moving another preset to the front changes the default parameters for every
                // caller. Its description says it fits most vlog, film, TV and animation videos.
                Name = "默认",
                Description = "适合绝大部分的vlog、电影、电视、动画片等类型的视频。",
                Parameters = new ImageProcessParameters
                (
                    granularity: GranularityEnum.KeyframeOnly,
                    differentTypeMinDifference: 5000,
                    sameTypeMaxDifference: 10,
                    similarTypeMaxDifference: 100,
                    smoothTypeMinValue: 80,
                    isSameCombined: false,
                    shortNoneCombiningMaxDurationInMs: 5000
                )
            },
            new PresetEntity
            {
                Name = "PPT",
                Description = "重点提取视频中的PPT画面。适用于网课、发布会等以播放PPT为主要内容的视频。",
                Parameters = new ImageProcessParameters
                (
                    granularity: GranularityEnum.AtMost300ms,
                    differentTypeMinDifference: 1000,
                    sameTypeMaxDifference: 3,
                    similarTypeMaxDifference: 50,
                    smoothTypeMinValue: 85,
                    isSameCombined: true,
                    shortNoneCombiningMaxDurationInMs: 3000
                )
            },

            new PresetEntity
            {
                Name = "定点拍摄",
                Description = "适合使用了稳定器、三脚架拍摄的视频，将自动合并大量的重复画面。分出来的段落较多，备选图少。",
                Parameters = new ImageProcessParameters
                (
                    granularity: GranularityEnum.AtMost1s,
                    differentTypeMinDifference: 3000,
                    sameTypeMaxDifference: 20,
                    similarTypeMaxDifference: 80,
                    smoothTypeMinValue: 80,
                    isSameCombined: true,
                    shortNoneCombiningMaxDurationInMs: 500
                )
            },

            new PresetEntity
            {
                Name = "手持拍摄",
                Description = "适合转换手持拍摄的视频，会排除抖动带来的误判。分出来的段落少，备选图多。但不会合并相似图片。",
                Parameters = new ImageProcessParameters
                (
                    granularity: GranularityEnum.KeyframeOnly,
                    differentTypeMinDifference: 5000,
                    sameTypeMaxDifference: 30,
                    similarTypeMaxDifference: 120,
                    smoothTypeMinValue: 80,
                    isSameCombined: false,
                    shortNoneCombiningMaxDurationInMs: 3000
                )
            },

            new PresetEntity
            {
                Name = "图片轮转",
                Description = "适合转换“连续静态图片播放”类型的的视频。",
                Parameters = new ImageProcessParameters
                (
                    granularity: GranularityEnum.AtMost1s,
                    differentTypeMinDifference: 1000,
                    sameTypeMaxDifference: 3,
                    similarTypeMaxDifference: 15,
                    smoothTypeMinValue: 85,
                    isSameCombined: true,
                    shortNoneCombiningMaxDurationInMs: 500
                )
            },
        };

        /// <summary>
        /// Default parameters.
        /// </summary>
        public static ImageProcessParameters Default { get; } = Defaults.First().Parameters;
    }
}
