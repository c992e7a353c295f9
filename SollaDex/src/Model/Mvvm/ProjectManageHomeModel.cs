/*
 * Bindable project summary for a project list: name, type, address, creator, description, creation
 * time, an optional update time, an id and an editability flag for the name. Every property except
 * Id stores the value and raises PropertyChanged under its own name, so a bound view refreshes on
 * each assignment. The model holds no logic of its own, and the editability flag is just stored
 * state for whatever binds to it.
 */
using System;

namespace SollaDex.Model.Mvvm
{
    public class ProjectManageHomeModel : NotifyPropertyBase
    {
        private string projectName;
        private DateTime createdTime;
        private DateTime? updatedTime;
        private string projectType;
        private int id;
        private bool isProjectNameEditable;
        private string projectAddress;
        private string projectCreator;
        private string projectDesc;

        public string ProjectDesc
        {
            get
            {
                return projectDesc;
            }
            set
            {
                projectDesc = value;
                RaisedPropertyChanged("ProjectDesc");
            }
        }

        public string ProjectCreator
        {
            get
            {
                return projectCreator;
            }
            set
            {
                projectCreator = value;
                RaisedPropertyChanged("ProjectCreator");
            }
        }

        public string ProjectAddress
        {
            get
            {
                return projectAddress;
            }
            set
            {
                projectAddress = value;
                RaisedPropertyChanged("ProjectAddress");
            }
        }
        /// <summary>
        /// Per-row editability flag for the project name; toggling it notifies bound controls.
        /// </summary>
        public bool IsProjectNameEditable
        {
            get
            {
                return isProjectNameEditable;
            }
            set
            {
                isProjectNameEditable = value;
                RaisedPropertyChanged("IsProjectNameEditable");
            }
        }
        /// <summary>
        /// Id is the only property here that raises no PropertyChanged, so a changed Id is not
        /// pushed to bindings.
        /// </summary>
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string ProjectName
        {
            get
            {
                return projectName;
            }
            set
            {
                projectName = value;
                RaisedPropertyChanged("ProjectName");
            }
        }
        public string ProjectType
        {
            get
            {
                return projectType;
            }
            set
            {
                projectType = value;
                RaisedPropertyChanged("ProjectType");
            }
        }
        /// <summary>
        /// UpdatedTime is nullable, so a project never updated can carry null, whereas CreatedTime
        /// reads as DateTime.MinValue until assigned.
        /// </summary>
        public DateTime? UpdatedTime
        {
            get
            {
                return updatedTime;
            }
            set
            {
                updatedTime = value;
                RaisedPropertyChanged("UpdatedTime");
            }
        }
        public DateTime CreatedTime
        {
            get
            {
                return createdTime;
            }
            set
            {
                createdTime = value;
                RaisedPropertyChanged("CreatedTime");
            }
        }
    }
}
