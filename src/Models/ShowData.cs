/*
 * Describes a show by id, name, running status and parameters, where each parameter has a type and
 * a list of allowed name/value options.
 */
namespace Renravio.Core.Sub.Models;

using System.Collections.Generic;
public class ShowData
{
    public string Id { get; set; } // file NAME
    public string Name { get; set; }

    public RunningStatus Status { get; set; }

    /// <summary>
    /// Parameters and AllowedOptions start as null until assigned, so readers must check before
    /// iterating.
    /// </summary>
    public List<Parameter> Parameters { get; set; }

    public class Parameter
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public List<AllowedOption> AllowedOptions { get; set; }
    }

    public class AllowedOption
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class RunningStatus
    {
        public bool Running { get; set; }
        public float Progress { get; set; }
        public float Remaining { get; set; }
        public string ActiveFile { get; set; }
    }
}
