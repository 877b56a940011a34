// Stand-in for Microsoft.SharePoint.Client (SharePoint Online CSOM), which is not served here. A site URL
// maps to a folder on this machine: <SharePointStandInRoot>/<host>/<site path>, the root taken from the
// host program's appSettings. As in CSOM, calls are queued and run by ExecuteQuery, which first raises
// ExecutingWebRequest and refuses a request without a bearer token. A server-relative URL is taken as
// written, not percent-decoded.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq.Expressions;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
    }

    public class WebRequestExecutor
    {
        public WebHeaderCollection RequestHeaders { get; } = new WebHeaderCollection();
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestExecutor WebRequestExecutor { get; } = new WebRequestExecutor();
    }

    public abstract class ClientObject
    {
        protected ClientObject(ClientContext context, string localPath, string serverRelativeUrl)
        {
            Context = context;
            LocalPath = localPath;
            ServerRelativeUrl = serverRelativeUrl;
        }

        internal ClientContext Context { get; }
        internal string LocalPath { get; }
        public string ServerRelativeUrl { get; }

        internal virtual void Check()
        {
            if (!Directory.Exists(LocalPath))
                throw new ServerException("File Not Found: " + ServerRelativeUrl);
        }
    }

    public class ClientContext : IDisposable
    {
        private readonly List<Action> _pending = new List<Action>();

        public ClientContext(string webFullUrl)
        {
            var uri = new Uri(webFullUrl);
            var site = uri.AbsolutePath.TrimEnd('/');
            var root = ConfigurationManager.AppSettings["SharePointStandInRoot"];
            Web = new Web(this, Path.Combine(root, uri.Host, Uri.UnescapeDataString(site).TrimStart('/')), site);
        }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        public Web Web { get; }

        /// <summary>
        /// The retrieval expressions are ignored in this stub, whereas CSOM loads the properties
        /// they name. Here Load only queues an existence check that runs in ExecuteQuery.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            _pending.Add(clientObject.Check);
        }

        internal void Enqueue(Action action) => _pending.Add(action);

        public void ExecuteQuery()
        {
            var args = new WebRequestEventArgs();
            ExecutingWebRequest?.Invoke(this, args);
            var authorization = args.WebRequestExecutor.RequestHeaders["Authorization"];
            if (authorization == null || !authorization.StartsWith("Bearer ") || authorization.Length == "Bearer ".Length)
                throw new ServerException("Access denied: the request has no bearer token.");

            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var action in pending)
                action();
        }

        public void Dispose() { }
    }

    public class Web : ClientObject
    {
        internal Web(ClientContext context, string localPath, string serverRelativeUrl) : base(context, localPath, serverRelativeUrl) { }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            var relative = serverRelativeUrl.Trim('/');
            return new Folder(Context, Path.Combine(LocalPath, relative), ServerRelativeUrl + "/" + relative);
        }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientContext context, string localPath, string serverRelativeUrl) : base(context, localPath, serverRelativeUrl)
        {
            Folders = new FolderCollection(this);
            Files = new FileCollection(this);
        }

        public FolderCollection Folders { get; }
        public FileCollection Files { get; }
    }

    public class FolderCollection
    {
        private readonly Folder _parent;

        internal FolderCollection(Folder parent) { _parent = parent; }

        public Folder Add(string url)
        {
            var folder = new Folder(_parent.Context, Path.Combine(_parent.LocalPath, url), _parent.ServerRelativeUrl + "/" + url);
            _parent.Context.Enqueue(() =>
            {
                _parent.Check();
                Directory.CreateDirectory(folder.LocalPath);
            });
            return folder;
        }
    }

    public class FileCreationInformation
    {
        public bool Overwrite { get; set; }
        public byte[] Content { get; set; }
        public string Url { get; set; }
    }

    public class FileCollection
    {
        private readonly Folder _parent;

        internal FileCollection(Folder parent) { _parent = parent; }

        public File Add(FileCreationInformation parameters)
        {
            var file = new File(_parent.Context, Path.Combine(_parent.LocalPath, parameters.Url), _parent.ServerRelativeUrl + "/" + parameters.Url);
            _parent.Context.Enqueue(() =>
            {
                _parent.Check();
                if (System.IO.File.Exists(file.LocalPath) && !parameters.Overwrite)
                    throw new ServerException("A file with the name " + file.ServerRelativeUrl + " already exists.");
                System.IO.File.WriteAllBytes(file.LocalPath, parameters.Content);
            });
            return file;
        }
    }

    public class File : ClientObject
    {
        internal File(ClientContext context, string localPath, string serverRelativeUrl) : base(context, localPath, serverRelativeUrl) { }

        internal override void Check()
        {
            if (!System.IO.File.Exists(LocalPath))
                throw new ServerException("File Not Found: " + ServerRelativeUrl);
        }
    }
}
