/*
 * Top-level saved state: a snapshot of every project plus a token string. The parameterless
 * constructor is there for deserialization.
 */
using System.Linq;

namespace Caltavio.VidSeg.Client.Native.Storage
{
    internal class StoragePersistentEntity
    {
        public StoragePersistentEntity()
        {
        }

        public StoragePersistentEntity(Project[] projects, string token)
        {
            // Keeps the order of the array; a null array throws.
            Projects = projects.Select(a => new ProjectPersistentEntity(a)).ToArray();
            Token = token;
        }

        public ProjectPersistentEntity[] Projects { get; set; }

        public string Token { get; set; }
    }
}
