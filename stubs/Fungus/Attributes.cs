// Stand-in for Fungus's editor attributes (CommandInfo, VariableInfo, VariableProperty): plain metadata.
using System;

namespace Fungus
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText, int priority = 0)
        {
            Category = category;
            CommandName = commandName;
            HelpText = helpText;
            Priority = priority;
        }

        public string Category { get; set; }
        public string CommandName { get; set; }
        public string HelpText { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VariableInfoAttribute : Attribute
    {
        public VariableInfoAttribute(string category, string variableType, int order = 0)
        {
            Category = category;
            VariableType = variableType;
            Order = order;
        }

        public string Category { get; set; }
        public string VariableType { get; set; }
        public int Order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class VariablePropertyAttribute : Attribute
    {
        public VariablePropertyAttribute(params Type[] variableTypes)
        {
            VariableTypes = variableTypes;
        }

        public Type[] VariableTypes { get; set; }
    }
}
