namespace OfficeInCloudWord2003Addin2
{
    using System.ComponentModel;
    using System.Diagnostics;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;

    [System.Runtime.InteropServices.ComVisible(false)]
    [StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddIn, IStartup
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        private IRuntimeServiceProvider RuntimeCallback;

        [EditorBrowsable(EditorBrowsableState.Never)]
        private IHostItemProvider HostItemHost;

        [EditorBrowsable(EditorBrowsableState.Never)]
        private ICachedDataProvider DataHost;

        internal Microsoft.Office.Interop.Word.Application Application;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public ThisAddIn(IRuntimeServiceProvider RuntimeCallback)
            : base(((IHostItemProvider)(RuntimeCallback.GetService(typeof(IHostItemProvider)))), RuntimeCallback, "AddIn", null, "ThisAddIn")
        {
            this.RuntimeCallback = RuntimeCallback;
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Initialize()
        {
            this.HostItemHost = ((IHostItemProvider)(this.RuntimeCallback.GetService(typeof(IHostItemProvider))));
            this.DataHost = ((ICachedDataProvider)(this.RuntimeCallback.GetService(typeof(ICachedDataProvider))));
            object hostObject = null;
            this.HostItemHost.GetHostObject("Microsoft.Office.Interop.Word.Application", "Application", out hostObject);
            this.Application = ((Microsoft.Office.Interop.Word.Application)(hostObject));
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
            this.BeginInitialization();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        public void InitializeDataBindings()
        {
            this.BindToData();
            this.EndInitialization();
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void OnShutdown()
        {
            base.OnShutdown();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeCachedData()
        {
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeData()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void BindToData()
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void BeginInitialization()
        {
            this.BeginInit();
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.EndInit();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeControls()
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [DebuggerNonUserCode]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }
    }
}
