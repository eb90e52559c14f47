using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Templates
{
    /// <summary>
    /// The activity templates (.bpf files) found under the template folders, by full path. With
    /// watching on, a change in a folder marks the cache stale, and the next Rebuild reads it again.
    /// </summary>
    public sealed class TemplateCache : IDisposable
    {
        private const string TemplatePattern = "*.bpf";

        private readonly string[] _folders;
        private readonly ILogger _logger;
        private readonly List<FileSystemWatcher> _watchers = new();
        private readonly object _sync = new();
        private IReadOnlyList<string> _templates = Array.Empty<string>();
        private bool _stale = true;

        public TemplateCache(string[] folders, bool watchForChanges, ILogger logger)
        {
            _folders = folders.Where(f => !string.IsNullOrEmpty(f)).ToArray();
            _logger = logger;
            if (!watchForChanges)
                return;

            foreach (var folder in _folders.Where(Directory.Exists))
            {
                var watcher = new FileSystemWatcher(folder, TemplatePattern) { IncludeSubdirectories = true };
                watcher.Created += OnFolderChanged;
                watcher.Deleted += OnFolderChanged;
                watcher.Renamed += OnFolderChanged;
                watcher.EnableRaisingEvents = true;
                _watchers.Add(watcher);
            }
        }

        public IReadOnlyList<string> Templates
        {
            get
            {
                lock (_sync)
                    return _templates;
            }
        }

        /// <summary>
        /// Reads the folders again when forced or when a watched folder changed since the last read.
        /// A folder that is missing holds no templates.
        /// </summary>
        public void Rebuild(bool force)
        {
            lock (_sync)
            {
                if (!force && !_stale)
                    return;
                _stale = false;
            }

            var templates = new List<string>();
            foreach (var folder in _folders)
            {
                try
                {
                    if (Directory.Exists(folder))
                        templates.AddRange(Directory.EnumerateFiles(folder, TemplatePattern, SearchOption.AllDirectories));
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    _logger.LogWarning(e, "Could not read the templates in {Folder}.", folder);
                }
            }

            lock (_sync)
                _templates = templates;
            _logger.LogDebug("Template cache holds {Count} templates.", templates.Count);
        }

        private void OnFolderChanged(object sender, FileSystemEventArgs e)
        {
            lock (_sync)
                _stale = true;
        }

        public void Dispose()
        {
            foreach (var watcher in _watchers)
                watcher.Dispose();
            _watchers.Clear();
        }
    }
}
