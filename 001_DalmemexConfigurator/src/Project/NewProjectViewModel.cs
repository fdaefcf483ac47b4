/*
 * Holds the state of the new-project dialog: the project name, the parent folder and the chosen
 * project type. The types come from the static list in ProjectBaseViewModel. Changing any of the
 * three re-raises CanCreateProject, so a Caliburn-bound Create action stays disabled until all
 * three are filled. CreateProject must run after the dialog is accepted. It builds a fresh project
 * instance from the container, using the selected type's GUID as key, and creates the project's
 * folder.
 */
using System;
using System.Collections.Generic;
using Dalmemex.Common.Wpf;
using Caliburn.Micro;
using System.Windows.Forms;
using Dalmemex.Configurator.Core;
using System.IO;
using System.Windows;
using Dalmemex.Modbus.Device;
using Dalmemex.ZBUS.Device;
using Sharp7;
using System.Linq.Expressions;
using System.ComponentModel;
using Dalmemex.Configurator.Common;

namespace Dalmemex.Configurator.Project
{
    internal sealed class NewProjectViewModel : ValidationViewModelBase
    {
        private string projectName = "Новый проект";
        /// <summary>
        /// Defaults to the user's Personal (Documents) folder until BrowsePath replaces it.
        /// </summary>
        private string projectDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private ProjectType selectedProjectType;

        public IProject Project { get; private set; }

        public string ProjectName
        {
            get { return this.projectName; }
            set
            {
                // CanCreateProject is re-raised only when SetField reports a change, so setting
                // the same text again causes no extra notification.
                if (this.SetField(ref this.projectName, value, () => this.ProjectName))
                    this.NotifyOfPropertyChange(() => this.CanCreateProject);
            }
        }

        public string ProjectDirectory
        {
            get { return this.projectDirectory; }
            set
            {
                if (this.SetField(ref this.projectDirectory, value, () => this.ProjectDirectory))
                    this.NotifyOfPropertyChange(() => this.CanCreateProject);
            }
        }

        public List<ProjectType> ProjectTypeList
        {
            get { return ProjectBaseViewModel.AvailableProjectTypeList; }
        }

        public ProjectType SelectedProjectType
        {
            get { return this.selectedProjectType; }
            set
            {
                // Picking a type overwrites whatever name was typed with a fixed prefix followed
                // by the type's Name. A type named "X" therefore gives a name ending in "_X".
                if (this.SetField(ref this.selectedProjectType, value, () => this.SelectedProjectType))
                {
                    this.ProjectName = "проект_" + this.selectedProjectType.Name;
                    this.NotifyOfPropertyChange(() => this.CanCreateProject);
                }
            }
        }

        public NewProjectViewModel()
        {
            // With at least one registered type, the first is preselected. Through the setter,
            // this also replaces the default project name. With an empty list the type stays null
            // and CanCreateProject is false.
            if (this.ProjectTypeList != null && this.ProjectTypeList.Count >= 1)
            {
                this.SelectedProjectType = this.ProjectTypeList[0];
            }
        }

        public void BrowsePath()
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Выберите расположение проекта";
            folderDialog.ShowNewFolderButton = false;

            // Cancelling the folder dialog leaves ProjectDirectory unchanged.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProjectDirectory = folderDialog.SelectedPath;
            }
        }

        public void CreateProject()
        {
            // Each call returns a new instance, because types are registered per request under
            // their GUID.
            Project = ShellBootstrapper.Container.GetInstance<IProject>(SelectedProjectType.GUID);

            Project.Name = ProjectName;
            // For example, directory "D:\Work" and name "A" give "D:\Work\A". The project's file
            // path itself is recomputed only when the project saves or loads.
            Project.ProjectDirectory = ProjectDirectory + "\\" + Project.Name;
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Project.ProjectDirectory); // Create project's folder
        }


        #region ValidateProperties

        public bool CanCreateProject
        {
            get
            {
                // All three must hold; a name or directory made only of whitespace counts as
                // missing.
                if (this.SelectedProjectType != null
                    && !string.IsNullOrWhiteSpace(this.ProjectName)
                    && !string.IsNullOrWhiteSpace(this.ProjectDirectory))
                    return true;
                return false;
            }
        }

        #endregion
    }    
}
