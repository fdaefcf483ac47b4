using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using Dalmemex.Common;
using Dalmemex.Common.Wpf;
using Dalmemex.Configurator.Common;
using Dalmemex.Configurator.Workspace.ViewModels;

namespace Dalmemex.Configurator.Workspace.ViewModels
{
    class AboutViewModel
    {
        private Assembly assembly = Assembly.GetExecutingAssembly();

        public string Title { get; private set; }
        public string ProductName { get; private set; }
        public string Version { get; private set; }
        public string VersionFull { get; private set; }
        public string Copyright { get; private set; }
        public string CompanyName { get; private set; }
        public string Description { get; private set; }

        public AboutViewModel()
        {
            //// Получаем полное название программы
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
            AssemblyProductAttribute product = (AssemblyProductAttribute)assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
            AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
            AssemblyCompanyAttribute company = (AssemblyCompanyAttribute)assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0];
            AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0];

            FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            VersionFull = verInfo.ProductVersion;
            // Keeps what comes before the first '-' or '+'. For example, "1.2.3-beta+abc" becomes
            // "1.2.3", and a version with neither character stays whole.
            var verShort = VersionFull.Split(new[] { '-', '+' }, 2)[0];

            Title = title.Title;
            ProductName = product.Product;
            // The resource string "WorkspaceView_VersionTitle" supplies a format string into which
            // the short version is placed as argument {0}.
            Version = String.Format(Dalmemex.Common.Res.ResManager.Instance.GetResourceString("WorkspaceView_VersionTitle", Dalmemex.Common.Res.CultureManager.Instance.UICulture), verShort);
            Copyright = copyright.Copyright;
            CompanyName = company.Company;
            Description = description.Description;
        }
    }
}
