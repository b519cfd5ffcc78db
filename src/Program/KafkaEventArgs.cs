/*
 * Bundles a topic string, an untyped message object and a Type value together.
 */
using System;
using Renravio;

namespace Renravio.Core.Sub.Program
{
    public class KafkaEventArgs
    {
        public string Topic { get; set; }
        public object Message { get; set; }
        public Type Type { get; set; }
    }
}
