/*
 * Holds an Id string together with an ActionsObject as a plain settable pair with no logic of its
 * own.
 */
namespace Renravio.Core.Sub.Models
{
    using Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Numerics;
    using RenravioInterfaces;
    using Renravio.Core.Sub.Services;
    using System.Runtime.ConstrainedExecution;
    using System.Collections.Concurrent;
    using Microsoft.AspNetCore.Connections;
    using Microsoft.AspNetCore.Routing.Constraints;
    using RenravioInterfaces.Scheduler;
    using Innovative.SolarCalculator;

    using System.Text.Json.Serialization;


    public class RevertAfterStoreObject
    {
        /// <summary>
        /// Id is never checked here; it stays null until a caller assigns it.
        /// </summary>
        public string Id { get; set; } 
        public ActionsObject Action { get; set; }
    }
}
