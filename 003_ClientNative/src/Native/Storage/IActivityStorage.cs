/*
 * Storage contract for projects and a stored token. It covers provisioning the base directory,
 * creating, querying, updating and removing projects by object or id, and persisting changes.
 * VideoFileController.Process treats a null result from GetProject as an unknown id.
 */
using Caltavio.VidSeg.Client.Native.SharedEntity;
using System.IO.Abstractions;

namespace Caltavio.VidSeg.Client.Native.Storage
{
    public interface IActivityStorage
    {
        IDirectoryInfo BaseDirectory { get; }

        void Provision();

        Project CreateProject();

        bool Exists(string id);

        Project GetProject(string id);

        void RemoveProject(Project project);

        void RemoveProject(string id);

        Project[] GetAll();

        Project Update(ProcessFileEntity video);

        void Persist();

        void SetToken(string token);

        string GetToken();
    }
}
