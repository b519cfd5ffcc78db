/*
 * Pairs a log text with a front-end response; LogMessage keeps its placeholder text until set.
 */
namespace Renravio.Core.Sub.Models
{
    using Microsoft.AspNetCore.Http.Connections;
    using Renravio.Core.Sub.Services;
    using System;

    public class ErrorMessageContainer
    {
        public String LogMessage = "Message did not get set";
        public  Helpers.CwsResponse FrontEndResponse { get; set; }
    }
}
