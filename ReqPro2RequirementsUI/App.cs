using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.Interfaces;

namespace ReqPro2RequirementsUI
{
    public class App : Application
    {
        List<ReqPro2RequirementsUI.Interfaces.IModelPulse> _ToPulse;
        ManualResetEvent _EventEnd;
        Thread _ThreadPulse;
        bool _contentLoaded;
        object theLock = new Object();

        public App()
        {
            _ToPulse = new List<IModelPulse>();
            _EventEnd = new ManualResetEvent(false);
            _ThreadPulse = new Thread(PerformPulse);
            _ThreadPulse.Start();
        }

        public void AddPulse(IModelPulse pulse)
        {
            lock (theLock)
            {
                if (pulse != null)
                    _ToPulse.Add(pulse);
            }
        }

        public void RemovePulse(IModelPulse pulse)
        {
            lock (theLock)
            {
                _ToPulse.RemoveAll(p => p == pulse);
            }
        }

        protected override void OnExit(ExitEventArgs args)
        {
            _EventEnd.Set();
        }

        private void PerformPulse()
        {
            while (true)
            {
                if (_EventEnd.WaitOne(10))
                    return;
                    
                List<IModelPulse> list;
                lock (theLock)
                {
                    list = new List<IModelPulse>(_ToPulse);
                }
                foreach (var pulse in list)
                {
                    try
                    {
                        this.Dispatcher.Invoke(() => pulse.Pulse());
                    }
                    catch { }
                }               
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;

            this.StartupUri = new System.Uri("View\\ReqProToJiraWindow.xaml", System.UriKind.Relative);

            System.Uri resourceLocater = new System.Uri("/ReqPro2Requirements;component/app.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
