using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace SelveFen.My
{
    /// <summary>
    /// The Visual Basic application framework: Main runs the application, which creates
    /// frmUpdater as its main form.
    /// </summary>
    internal class MyApplication : WindowsFormsApplicationBase
    {
        [STAThread]
        internal static void Main(string[] Args)
        {
            Application.SetCompatibleTextRenderingDefault(false);
            MyProject.Application.Run(Args);
        }

        protected override void OnCreateMainForm()
        {
            MainForm = MyProject.Forms.frmUpdater;
        }
    }

    internal static class MyProject
    {
        internal static MyApplication Application { get; } = new MyApplication();

        internal static MyForms Forms { get; } = new MyForms();

        /// <summary>
        /// Hands out one live instance of each form, and a new one once the last was closed.
        /// </summary>
        internal sealed class MyForms
        {
            private frmUpdater m_frmUpdater;
            private frmSettings m_frmSettings;

            public frmUpdater frmUpdater
            {
                get
                {
                    m_frmUpdater = Create__Instance__(m_frmUpdater);
                    return m_frmUpdater;
                }
            }

            public frmSettings frmSettings
            {
                get
                {
                    m_frmSettings = Create__Instance__(m_frmSettings);
                    return m_frmSettings;
                }
            }

            private static T Create__Instance__<T>(T Instance) where T : Form, new()
            {
                if (Instance is null || Instance.IsDisposed)
                {
                    return new T();
                }

                return Instance;
            }
        }
    }
}
