/*
 * A named command with string arguments, tagged with a numeric id and an instance id.
 */
namespace Caltavio.VidSeg.Contracts.Reciprocity;

public class CommandEntity
{
    public int Id { get; set; }
    public string InstanceId { get; set; }

    public string Command { get; }
    public string[] Parameters { get; }

    /// <summary>
    /// Because parameters is params, a call with no extra arguments stores an empty array.
    /// </summary>
    public CommandEntity(int id, string instanceId, string command, params string[] parameters)
    {
        Id = id;
        InstanceId = instanceId;
        Command = command;
        Parameters = parameters;
    }
}
