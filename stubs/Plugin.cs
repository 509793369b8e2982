// Stand-in for the host automation program: the base classes, attributes and exceptions that a
// plug-in's actions, activities and binders are built on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;
using AutoMate.Plugins.Types;
using AutoMate.Utilities.Helpers;

namespace AutoMate
{
    /// <summary>
    /// Declares the attributes, base classes and exceptions that a plug-in action is built on.
    /// ActionInfo finds its activity by the Id in each ActivityAttribute through reflection, or
    /// uses the action's default activity. It then gives the activity a back-reference to the
    /// action. Each activity creates the binder type named in its attribute. Binders load and save
    /// step parameters, and password fields pass through Crypt. Crypt uses a key derived from the
    /// action's passphrase and stores the random IV ahead of the cipher text.
    /// </summary>
    public enum ActionCategory { Web }

    public enum LicenseType { Subscription }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionAttribute : Attribute
    {
        public string Tag { get; set; }
        public Type DefaultActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionMetadataAttribute : Attribute
    {
        public Type ResourceClass { get; set; }
        public string TitleResource { get; set; }
        public string DescriptionResource { get; set; }
        public string KeywordsResource { get; set; }
        public int HelpId { get; set; }
        public string LicenseId { get; set; }
        public ActionCategory Category { get; set; }
        public LicenseType LicenseNeeded { get; set; }
    }

    /// <summary>A stored key that is read under another name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ParameterMapAttribute : Attribute
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Id { get; set; }
        public Type BelongsTo { get; set; }
        public Type BinderType { get; set; }
        public string DefaultAttribute { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityMetadataAttribute : Attribute
    {
        public Type ResourceClass { get; set; }
        public string LabelResource { get; set; }
        public string TitleResource { get; set; }
        public string CategoryResource { get; set; }
        public string KeywordsResource { get; set; }
        public int HelpId { get; set; }
        public bool CreatesSession { get; set; }
    }

    public interface IContext
    {
        IContextInfo Info { get; }
        IDictionary<string, object> Variables { get; }
        IDictionary<string, DataSet> Datasets { get; }
        /// <summary>Open sessions by name, each holding what the step that opened it keeps.</summary>
        IDictionary<string, object> Sessions { get; }
    }

    public abstract class ActionInfo
    {
        private const string SessionKey = "SESSION";

        public virtual string CryptPassphrase => string.Empty;

        public ActionAttribute Markup => GetType().GetCustomAttribute<ActionAttribute>();

        public string DefaultSessionName => Markup.Tag + "session";

        public virtual void DeclareExceptions(IList<AutoMateException> exceptions)
        {
        }

        protected abstract Type[] GetActivityOrder();

        public IList<Type> Activities => GetActivityOrder();

        /// <summary>The activity whose Id is given, or the action's default activity for null.</summary>
        public ActivityInfo GetActivity(string id)
        {
            var type = id == null ? Markup.DefaultActivity
                : GetActivityOrder().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().Id == id);
            if (type == null)
                throw new ActionNotSupportedException();
            var activity = (ActivityInfo)Activator.CreateInstance(type);
            activity.Action = this;
            return activity;
        }

        public bool HasSession(AmlParam p)
        {
            return p.Has(SessionKey);
        }

        public string GetSessionName(AmlParam p)
        {
            return p.GetString(SessionKey, DefaultSessionName);
        }

        public void SetSessionName(AmlParam p, string name)
        {
            p.Set(SessionKey, name);
        }
    }

    public abstract class ActivityInfo
    {
        public ActionInfo Action { get; internal set; }

        public GenericBinder CreateBinder()
        {
            return (GenericBinder)Activator.CreateInstance(GetType().GetCustomAttribute<ActivityAttribute>().BinderType);
        }

        public virtual string GetStepDescription(AmlParam p)
        {
            return string.Empty;
        }

        public virtual void DescribeStep(DescribeStepArgs args)
        {
            args.Builder.Append(GetStepDescription(args.Param));
        }

        /// <summary>Runs the step with the values its binder loaded.</summary>
        public virtual void Run(GenericBinder binder, IContext context)
        {
            throw new ActionNotSupportedException();
        }
    }

    public class GenericBinder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _SessionName;
        public string SessionName
        {
            get { return _SessionName; }
            set { _SessionName = value; RaisePropertyChanged("SessionName"); }
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public virtual void Load(AmlParam p, IContext context)
        {
        }

        public virtual void Save(AmlParam p, IContext context)
        {
        }

        public static int GetInt(string key, string value)
        {
            int result;
            if (!int.TryParse(value, out result))
                throw new AutoMateException(string.Format("The value '{0}' of {1} is not a number.", value, key));
            return result;
        }

        protected string LoadPasswordField(AmlParam p, string value, IContext context)
        {
            return Crypt.Decrypt(value, context.Info.Action.CryptPassphrase);
        }

        protected void SetPasswordField(AmlParam p, string value, string key, IContext context)
        {
            p.Set(key, Crypt.Encrypt(value, context.Info.Action.CryptPassphrase));
        }
    }

    public class AutoMateException : Exception
    {
        public AutoMateException()
        {
        }

        public AutoMateException(string message) : base(message)
        {
        }
    }

    public class ActivityException : AutoMateException
    {
        public ActivityException(Enum code, string message) : base(message)
        {
            Code = code;
        }

        public Enum Code { get; }
    }

    public class MissingRequiredParameterException : AutoMateException
    {
        public MissingRequiredParameterException()
        {
        }

        public MissingRequiredParameterException(string key) : base("Missing required parameter " + key)
        {
        }
    }

    public class ActionNotSupportedException : AutoMateException
    {
    }

    public class VariableNotFoundException : AutoMateException
    {
    }

    public class VariableUpdateException : AutoMateException
    {
    }
}

namespace AutoMate.Core.Steps
{
    public class DescribeStepArgs
    {
        public DescribeStepArgs(AmlParam param, GenericBinder binder)
        {
            Param = param;
            Binder = binder;
        }

        public AmlParam Param { get; }
        public GenericBinder Binder { get; }
        public StringBuilder Builder { get; } = new StringBuilder();
    }
}

namespace AutoMate.Core.Interfaces
{
    public interface IContextInfo
    {
        ActionInfo Action { get; }
    }
}

namespace AutoMate.Plugins.Types
{
    /// <summary>A table of text cells, as the host keeps a dataset.</summary>
    public class DataSet
    {
        public DataSet(string[] columns)
        {
            Columns = columns;
        }

        public string[] Columns { get; }
        public List<string[]> Rows { get; } = new List<string[]>();

        public string[] CreateRow(string[] values)
        {
            var row = new string[Columns.Length];
            Array.Copy(values, row, Math.Min(values.Length, row.Length));
            return row;
        }
    }
}

namespace AutoMate.Resources.Plugins.Common
{
    public static class R
    {
        public const string EnumLabelProxyDefault = "Default";
        public const string EnumLabelProxyNone = "None";
        public const string EnumLabelProxyHttp = "HTTP";
    }
}

namespace AutoMate.Utilities.Helpers
{
    /// <summary>Encrypts stored secrets with a passphrase (AES, random IV before the cipher text).</summary>
    public static class Crypt
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("AutoMate.Host");

        private static System.Security.Cryptography.Aes Create(string passphrase)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = new System.Security.Cryptography.Rfc2898DeriveBytes(passphrase, Salt, 1000).GetBytes(32);
            return aes;
        }

        public static string Encrypt(string text, string passphrase)
        {
            using (var aes = Create(passphrase))
            using (var encryptor = aes.CreateEncryptor())
            {
                var data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }

        public static string Decrypt(string stored, string passphrase)
        {
            var data = Convert.FromBase64String(stored);
            using (var aes = Create(passphrase))
            {
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
