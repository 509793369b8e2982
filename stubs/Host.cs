// Stand-in for the host automation program: its run context, its step list reader, its licence
// check (which always refuses), the step runner that lies behind that check, and the example
// program that loads a built plug-in the way the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AutoMate.Core.Exceptions;
using AutoMate.Core.Interfaces;
using AutoMate.Core.Steps;
using AutoMate.Core.Steps.Lists;
using AutoMate.Plugins.Types;
using AutoMate.Utilities.UI.Actions;

namespace AutoMate.Utilities.UI.Actions
{
    public class ContextInfo : IContextInfo
    {
        public ContextInfo(ActionInfo action)
        {
            Action = action;
        }

        public ActionInfo Action { get; }
    }
}

namespace AutoMate.Core.Exceptions
{
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}

namespace AutoMate.Core.Steps.Lists
{
    /// <summary>Reads a task's AML: the action's steps, with its ParameterMap keys renamed.</summary>
    public static class StepList
    {
        public static IList<AmlParam> Read(string aml, ActionInfo action)
        {
            var maps = action.GetType().GetCustomAttributes<ParameterMapAttribute>().ToList();
            var steps = XElement.Parse("<AMTASK>" + aml + "</AMTASK>").Elements()
                .Where(e => string.Equals(e.Name.LocalName, action.Markup.Tag, StringComparison.OrdinalIgnoreCase))
                .ToList();
            foreach (var step in steps)
            {
                foreach (var map in maps)
                {
                    var from = step.Attribute(map.From);
                    if (from != null && step.Attribute(map.To) == null)
                    {
                        step.SetAttributeValue(map.To, from.Value);
                        from.Remove();
                    }
                }
            }
            return steps.Select(s => new AmlParam(s)).ToList();
        }
    }
}

namespace AutoMate.Core
{
    public class RunContext : IContext
    {
        public RunContext(ActionInfo action)
        {
            Info = new ContextInfo(action);
        }

        public IContextInfo Info { get; }
        public IDictionary<string, object> Variables { get; } = new Dictionary<string, object>();
        public IDictionary<string, DataSet> Datasets { get; } = new Dictionary<string, DataSet>();
        public IDictionary<string, object> Sessions { get; } = new Dictionary<string, object>();
    }

    public static class License
    {
        /// <summary>The licence server cannot be reached from this stand-in: every action is refused.</summary>
        public static void Check(ActionInfo action)
        {
            var metadata = action.GetType().GetCustomAttribute<ActionMetadataAttribute>();
            throw new LicenseException(string.Format("No {0} licence {1} is available for {2}.",
                metadata?.LicenseNeeded, metadata?.LicenseId, action.Markup.Tag));
        }
    }

    /// <summary>Describes, loads, saves and runs an action's steps in one run context.</summary>
    public class StepRunner
    {
        public StepRunner(ActionInfo action)
        {
            Context = new RunContext(action);
        }

        public RunContext Context { get; }

        private ActionInfo Action => Context.Info.Action;

        public IList<AmlParam> Read(string aml)
        {
            var steps = StepList.Read(aml, Action);
            foreach (var step in steps)
                step.Variables = Context.Variables;
            return steps;
        }

        public GenericBinder Load(AmlParam p)
        {
            return Load(Activity(p), p);
        }

        private ActivityInfo Activity(AmlParam p)
        {
            return Action.GetActivity(p.GetString("ACTIVITY"));
        }

        private GenericBinder Load(ActivityInfo activity, AmlParam p)
        {
            var binder = activity.CreateBinder();
            binder.Load(p, Context);
            return binder;
        }

        public AmlParam Save(string activityId, GenericBinder binder)
        {
            var p = new AmlParam(new XElement(Action.Markup.Tag.ToUpperInvariant(), new XAttribute("ACTIVITY", activityId)));
            binder.Save(p, Context);
            return p;
        }

        public string Describe(AmlParam p)
        {
            var activity = Activity(p);
            var args = new DescribeStepArgs(p, Load(activity, p));
            activity.DescribeStep(args);
            return args.Builder.ToString();
        }

        public void Run(AmlParam p)
        {
            var activity = Activity(p);
            activity.Run(Load(activity, p), Context);
        }
    }

    public static class Program
    {
        /// <summary>AutoMate.Host.exe PLUGIN.dll [TASK.aml]: loads the plug-in, checks its licence, runs the task.</summary>
        public static int Main(string[] args)
        {
            var assembly = Assembly.LoadFrom(args[0]);
            var type = assembly.GetTypes().First(t => typeof(ActionInfo).IsAssignableFrom(t) && !t.IsAbstract);
            var action = (ActionInfo)Activator.CreateInstance(type);
            Console.WriteLine("Action {0}: {1}", action.Markup.Tag,
                string.Join(", ", action.Activities.Select(a => a.GetCustomAttribute<ActivityAttribute>().Id)));
            try
            {
                License.Check(action);
            }
            catch (LicenseException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            var runner = new StepRunner(action);
            foreach (var step in runner.Read(File.ReadAllText(args[1])))
            {
                Console.WriteLine(runner.Describe(step));
                runner.Run(step);
            }
            return 0;
        }
    }
}
