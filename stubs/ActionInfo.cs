// Stand-in for the AutoMate host: the base of a plug-in's action, the attributes the host reads
// from it, and the base of an activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AutoMate.Plugins.Attributes;
using AutoMate.Utilities.UI;

namespace AutoMate.Plugins
{
    public enum ActionCategory
    {
        DataConversionAndDatabase
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionAttribute : Attribute
    {
        /// <summary>
        /// The tag of the action's steps.
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// The activity of a step without ACTIVITY.
        /// </summary>
        public Type DefaultActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionMetadataAttribute : Attribute
    {
        public string TitleResource { get; set; }
        public string DescriptionResource { get; set; }
        public int HelpId { get; set; }
        public string KeywordsResource { get; set; }
        public ActionCategory Category { get; set; }
        /// <summary>
        /// The licence the host checks before it runs a step of the action.
        /// </summary>
        public string LicenseId { get; set; }
        public Type ResourceClass { get; set; }
    }

    public abstract class ActionInfo
    {
        public virtual string CryptPassphrase => string.Empty;

        public string Tag => GetType().GetCustomAttribute<ActionAttribute>().Tag;

        public virtual void DeclareExceptions(IList<AutoMateException> exceptions)
        {
        }

        protected virtual Type[] GetActivityOrder()
        {
            return new Type[0];
        }

        internal Type[] Activities => GetActivityOrder();

        public virtual string UpgradeAML(string strTagline, int MajorVersion, int MinorVersion, int ReleaseVersion)
        {
            return strTagline;
        }

        public virtual string UpgradeAML3(string strTagline, Version incomingVersion)
        {
            return strTagline;
        }

        /// <summary>
        /// Whether a step with this tag belongs to the action: its own tag, or the legacy tag
        /// one of its activities replaced.
        /// </summary>
        public bool Handles(string tag)
        {
            return string.Equals(tag, Tag, StringComparison.OrdinalIgnoreCase) || LegacyActivity(tag) != null;
        }

        /// <summary>
        /// Reads a step of the action, written under the action's tag; a legacy tag becomes the
        /// activity that replaced it.
        /// </summary>
        public AmlParam CreateParam(string strTagline)
        {
            XElement element = XElement.Parse(strTagline);
            string tag = element.Name.LocalName;
            Type activity = LegacyActivity(tag);
            if (activity == null)
            {
                string id = (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("ACTIVITY", StringComparison.OrdinalIgnoreCase));
                activity = id == null ? GetType().GetCustomAttribute<ActionAttribute>().DefaultActivity
                    : Activities.FirstOrDefault(type => string.Equals(ActivityAttribute.Of(type).Id, id, StringComparison.OrdinalIgnoreCase));
                if (activity == null)
                    throw new AutoMateException($"{tag} has no activity {id}.");
            }
            return new AmlParam(strTagline, Tag, ActivityAttribute.Of(activity).Id);
        }

        public string GetSessionName(AmlParam p)
        {
            return p.GetString("SESSION", DefaultSessionName);
        }

        /// <summary>
        /// Writes the session name; the default one is left out.
        /// </summary>
        public void SetSessionName(AmlParam p, string name)
        {
            p.Set("SESSION", string.IsNullOrEmpty(name) || name == DefaultSessionName ? null : name);
        }

        private string DefaultSessionName => GetType().Name.Replace("Action", string.Empty) + "Session1";

        private Type LegacyActivity(string tag)
        {
            return Activities.FirstOrDefault(type => string.Equals(ActivityAttribute.Of(type).LegacyTag, tag, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface IActivity
    {
        GenericBinder CreateBinder();
        void Run(GenericBinder binder, TaskRuntime runtime);
    }

    /// <summary>
    /// An activity: runs a step whose settings its binder has loaded.
    /// </summary>
    public abstract class Activity<TBinder> : IActivity where TBinder : GenericBinder, new()
    {
        GenericBinder IActivity.CreateBinder()
        {
            return new TBinder();
        }

        void IActivity.Run(GenericBinder binder, TaskRuntime runtime)
        {
            Run((TBinder)binder, runtime);
        }

        protected abstract void Run(TBinder binder, TaskRuntime runtime);
    }
}

namespace AutoMate.Plugins.Attributes
{
    /// <summary>
    /// Marks an activity with its AML id and, where it replaced an older action, that action's tag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Id { get; set; }
        public string LegacyTag { get; set; }

        public static ActivityAttribute Of(Type activity)
        {
            return activity.GetCustomAttribute<ActivityAttribute>();
        }
    }
}
