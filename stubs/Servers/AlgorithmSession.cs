// Stand-in for the maker's algorithm server: one WebSocket session of SlaveManipulation's protocol.
// The client sends a JSON array of CommandEntity; this sends arrays of commands and the client answers each with
// a Return of the same Id. Process and ApplyParameters end with Result (a FrameAnalyzeResult), Authorize with
// AuthorizeResult, which is always False (a licence check), and input it can't read with Failure.
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using Caltavio.VidSeg.Contracts.Data;
using Caltavio.VidSeg.Contracts.Reciprocity;
using Newtonsoft.Json;

namespace VidSeg.StandIns;

public class AlgorithmSession(WebSocket socket)
{
    private int id;

    public async Task RunAsync()
    {
        var request = (await ReceiveAsync())?.FirstOrDefault();
        if (request == null)
            return;
        try
        {
            var result = request.Command switch
            {
                ProcessCommands.Authorize => Command(AlgorithmCommands.AuthorizeResult, bool.FalseString),
                ProcessCommands.Process => Command(AlgorithmCommands.Result, JsonConvert.SerializeObject(
                    await ProcessAsync(JsonConvert.DeserializeObject<InitialProcessEntity>(request.Parameters[0])!))),
                ProcessCommands.ApplyParameters => Command(AlgorithmCommands.Result, JsonConvert.SerializeObject(
                    Apply(JsonConvert.DeserializeObject<ApplyProcessEntity>(request.Parameters[0])!))),
                _ => Command(AlgorithmCommands.Failure, $"unknown command [{request.Command}]"),
            };
            await CallAsync(result);
        }
        catch (Exception e) when (e is JsonException or NullReferenceException or IndexOutOfRangeException or FormatException)
        {
            await CallAsync(Command(AlgorithmCommands.Failure, e.Message));
        }
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }

    private async Task<FrameAnalyzeResult> ProcessAsync(InitialProcessEntity entity)
    {
        var frames = new List<FrameAnalyzeEntity>();
        for (int i = 0; i < entity.Files.Length; i++)
        {
            var file = entity.Files[i];
            var progress = Command(AlgorithmCommands.Progress, ((i + 1.0) / entity.Files.Length).ToString(CultureInfo.InvariantCulture));
            if (i == 0)
            {
                await CallAsync(Command(AlgorithmCommands.LoadFile, "prev", file.FileName), progress);
                frames.Add(new FrameAnalyzeEntity(file.FileName, i, file.Timing, file.IsKeyFrame));
                continue;
            }
            var returns = await CallAsync(
                Command(AlgorithmCommands.LoadFile, "cur", file.FileName),
                Command(AlgorithmCommands.MakeDifference, "diff", "prev", "cur"),
                Command(AlgorithmCommands.CountWhite, "diff"),
                Command(AlgorithmCommands.PHashSimilarity, "prev", "cur"),
                Command(AlgorithmCommands.Dispose, "diff"),
                Command(AlgorithmCommands.Dispose, "prev"),
                Command(AlgorithmCommands.Assign, "prev", "cur"),
                progress);
            var pixelDiff = int.Parse(returns[2][0], CultureInfo.InvariantCulture);
            var similarity = double.Parse(returns[3][0], CultureInfo.InvariantCulture);
            frames.Add(new FrameAnalyzeEntity(file.FileName, i, file.Timing, file.IsKeyFrame, pixelDiff, (int)Math.Round((1 - similarity) * 64)));
        }
        if (frames.Count > 0)
            await CallAsync(Command(AlgorithmCommands.Dispose, "prev"));
        var result = frames.ToArray();
        return new FrameAnalyzeResult(entity.Parameters, MakeSections(result, entity.Subtitles, entity.Parameters), result);
    }

    private static FrameAnalyzeResult Apply(ApplyProcessEntity entity)
        => new FrameAnalyzeResult(entity.Parameters, MakeSections(entity.Frames, entity.Subtitles, entity.Parameters), entity.Frames);

    /// <summary>
    /// A section begins at the first frame and at each frame whose PixelDiff reaches DifferentTypeMinDifference,
    /// and lasts to the next one, with the text of the subtitles in its span.
    /// </summary>
    private static Section[] MakeSections(FrameAnalyzeEntity[] frames, SubtitleEntity[]? subtitles, ImageProcessParameters parameters)
    {
        var minDifference = parameters.DifferentTypeMinDifference ?? int.MaxValue;
        var starts = Enumerable.Range(0, frames.Length).Where(i => i == 0 || frames[i].PixelDiff >= minDifference).ToArray();
        var lastEnd = new[] { frames.LastOrDefault()?.Timing ?? TimeSpan.Zero }
            .Concat((subtitles ?? []).Select(a => a.EndTime)).Max();
        return starts.Select((start, k) =>
        {
            var next = k + 1 < starts.Length ? starts[k + 1] : frames.Length;
            var begin = frames[start].Timing;
            var end = next < frames.Length ? frames[next].Timing : lastEnd;
            return new Section
            {
                Type = SlidesType.Different,
                Timing = begin,
                Duration = end - begin,
                Files = frames[start..next],
                Text = string.Join("\n", (subtitles ?? []).Where(a => a.StartTime < end && a.EndTime > begin).Select(a => a.Text)),
            };
        }).ToArray();
    }

    private CommandEntity Command(string command, params string[] parameters)
        => new CommandEntity(Interlocked.Increment(ref id), null, command, parameters);

    /// <summary>
    /// Sends the commands and waits for the client's Return of each; gives their results in order.
    /// </summary>
    private async Task<string[][]> CallAsync(params CommandEntity[] commands)
    {
        await socket.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(commands)), WebSocketMessageType.Text, true, CancellationToken.None);
        var returns = (await ReceiveAsync() ?? []).ToDictionary(a => a.Id, a => a.Parameters);
        return commands.Select(a => returns.TryGetValue(a.Id, out var r) ? r : []).ToArray();
    }

    private async Task<CommandEntity[]?> ReceiveAsync()
    {
        using var message = new MemoryStream();
        var buffer = new byte[4096];
        WebSocketReceiveResult received;
        do
        {
            received = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (received.MessageType == WebSocketMessageType.Close)
                return null;
            message.Write(buffer, 0, received.Count);
        } while (!received.EndOfMessage);
        return JsonConvert.DeserializeObject<CommandEntity[]>(Encoding.UTF8.GetString(message.ToArray()));
    }
}
