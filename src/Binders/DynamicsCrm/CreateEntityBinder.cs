/*
 * Holds the editable settings of the create-entity step: the entity name, the result variable and
 * a list of attribute objects. Load fills them from the step's parameters and Save writes them
 * back. The R-prefixed getters give CreateEntityActivity.Run the values and throw
 * MissingRequiredParameterException for blanks. Entity and ResultVariable raise change
 * notifications when set; the attribute list does not.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Data;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using AutoMate.Core;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;
using AutoMate.Core.Exceptions;

using ReflectionUtility;
using AutoMate.Utilities.Helpers;
using AutoMate.Plugins.Crm.Data;
using Attribute = AutoMate.Plugins.Crm.Data.Attribute;

namespace AutoMate.Plugins.Crm.Binders.DynamicsCrm
{
    public class CreateEntityBinder : ServerControlBinder
    {
        private String _Entity;
        public String Entity
        {
            get { return _Entity; }
            set { _Entity = value; RaisePropertyChanged("Entity"); }
        }

        private String _ResultVariable;
        public String ResultVariable
        {
            get { return _ResultVariable; }
            set { _ResultVariable = value; RaisePropertyChanged("ResultVariable"); }
        }

        private ObservableCollection<Attribute> _Attribute;
        public ObservableCollection<Attribute> Attribute {
            // The collection is created on first read, so callers never see null. The setter
            // ignores reassignment of the same instance and raises no notification.
            get { if (_Attribute == null) _Attribute = new ObservableCollection<Attribute>(); return _Attribute; }
            set { if (value != this._Attribute) _Attribute = value; }
        }
        
        private const String PEntity = "ENTITY";
        private const String PResultVariable = "RESULTVARIABLE";

        public CreateEntityBinder() : base() { }

        public String REntity
        {
            get
            {
                // Null, empty and whitespace-only names all count as missing, and the exception
                // carries the ENTITY key.
                if (String.IsNullOrWhiteSpace(Entity)) throw new MissingRequiredParameterException(CreateEntityBinder.PEntity);
                return Entity;
            }
        }

        public String RResultVariable
        {
            get
            {
                if (String.IsNullOrWhiteSpace(ResultVariable)) throw new MissingRequiredParameterException(CreateEntityBinder.PResultVariable);
                return ResultVariable;
            }
        }
        
        public override void Load(AmlParam p, IContext context)
        {
            base.Load(p, context);
            Entity = p.GetString(PEntity);
            ResultVariable = p.GetString(PResultVariable);

            // Clearing first keeps Load from appending to attributes left by an earlier load of
            // the same binder.
            this.Attribute.Clear();
            foreach (Attribute attrib in p.GetObjects<Attribute>())
            {
                this.Attribute.Add(attrib);
            }
        }

        public override void Save(AmlParam p, IContext context)
        {
            base.Save(p, context);
            // Existing objects are removed before writing, so attributes deleted in the binder do
            // not stay in the parameters.
            p.RemoveObjects();
            // A blank entity or variable is simply not written; the R getters report it only when
            // the step runs.
            if (!String.IsNullOrWhiteSpace(Entity)) p.Set(PEntity, Entity);
            if (!String.IsNullOrWhiteSpace(ResultVariable)) p.Set(PResultVariable, ResultVariable);
            if (Attribute.Count > 0)
            {
                foreach (Attribute attrib in Attribute)
                {
                    // Attributes lacking either a logical name or a type are dropped on save and
                    // do not come back on the next Load. Example: of three rows where one has no
                    // Type, two are written.
                    if (!string.IsNullOrEmpty(attrib.LogicalName) && !string.IsNullOrEmpty(attrib.Type))
                    {
                        p.AddObject(attrib);
                    }
                }
            }
        }
    }
}
