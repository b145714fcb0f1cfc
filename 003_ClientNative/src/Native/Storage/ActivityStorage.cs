using Newtonsoft.Json;
using Serilog;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace Caltavio.VidSeg.Client.Native.Storage
{
    public class ActivityStorage : IActivityStorage
    {
        private const string JsonFileName = "activity.json";

        private const string StoragePath = @"Caltavio\Editool\Storage";

        private readonly string defaultBaseDirectory;

        private readonly IFileInfo jsonPath;

        private readonly ConcurrentDictionary<string, Project> projects;

        private readonly IFileSystem fs;

        private readonly ILogger logger;

        private string token;

        private object persistingLockObject = new object();

        public ActivityStorage(IFileSystem fs, ILogger logger, ServerSettings settings)
        {
            this.fs = fs;
            this.logger = logger;

            defaultBaseDirectory = fs.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StoragePath);
            BaseDirectory = fs.DirectoryInfo.FromDirectoryName(settings.BaseDirectory ?? defaultBaseDirectory);

            jsonPath = fs.FileInfo.FromFileName(this.fs.Path.Combine(BaseDirectory.FullName, JsonFileName));

            projects = new ConcurrentDictionary<string, Project>(LoadProjects().ToDictionary(a => a.Id));
        }

        public IDirectoryInfo BaseDirectory { get; }

        public bool Exists(string id)
        {
            return projects.TryGetValue(id, out _);
        }

        public Project GetProject(string id)
        {
            return id == null ? null : projects.TryGetValue(id, out var pt) ? pt : null;
        }

        public void Provision()
        {
            var projects = GetAll();
            try
            {
                if (!BaseDirectory.Exists)
                {
                    BaseDirectory.Create();
                    logger.Information($"Created directories:[{BaseDirectory}]");
                    return;
                }

                BaseDirectory.GetDirectories()
                    .Where(dir => !projects.Any(proj => dir.Name.Contains(proj.Id)))
                    .ToList()
                    .ForEach(a =>
                    {
                        a.Delete(true);
                        logger.Information($"Clear up the invalid directories:[{a.Name}]");
                    });
            }
            catch (Exception e)
            {
                logger.Warning(e, "failed to clear up invalid directories.");
            }
        }

        public Project CreateProject()
        {
            var proj = new Project(this, fs, logger);
            projects[proj.Id] = proj;
            SaveProjects();

            return proj;
        }

        public void RemoveProject(string id) => RemoveProject(GetProject(id));

        public void RemoveProject(Project project)
        {
            project.CleanDiskFiles();

            if (projects.TryRemove(project.Id, out _))
                SaveProjects();
            else
                logger.Warning("Failed to remove project [" + project.Id + "] from collection.");
        }


        public void Persist() => SaveProjects();

        public Project[] GetAll() => projects.Select(a => a.Value).ToArray();

        public Project Update(ProcessFileEntity video)
        {
            var proj = GetProject(video.Id);
            proj.Update(video);
            SaveProjects();

            return proj;
        }

        public void SetToken(string token)
        {
            this.token = token;
            SaveProjects();
        }

        public string GetToken() => token;

        private IEnumerable<Project> LoadProjects()
        {
            if (!jsonPath.Exists)
            {
                return Enumerable.Empty<Project>();
            }

            try
            {
                var content = fs.File.ReadAllText(jsonPath.FullName);
                var projs = JsonConvert.DeserializeObject<StoragePersistentEntity>(content);
                token = projs.Token;
                return projs.Projects.Select(a => a.ToProject(this, fs, logger)).ToDictionary(a => a.Id).Values;
            }
            catch (JsonSerializationException ee)
            {
                logger.Warning(ee, "failed to parse saved projects, load empty.");
                return Enumerable.Empty<Project>();
            }
            catch (Exception e)
            {
                logger.Warning(e, "failed to load projects, load empty.");
                return Enumerable.Empty<Project>();
            }
        }

        private void SaveProjects()
        {
            lock (persistingLockObject)
            {
                var json = JsonConvert.SerializeObject(new StoragePersistentEntity(GetAll(), token));
                fs.File.WriteAllText(jsonPath.FullName, json);
            }
        }
    }
}
