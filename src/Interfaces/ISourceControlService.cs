/*
 * Declares source control by SourceId through numbered digital, analog and serial values, read and
 * written as bool, ushort and string respectively, plus a ttl setting per source or for all
 * sources. Only the reboot request is awaited; the rest return synchronously.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Sources;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface ISourceControlService
    {
        ServiceResult<object> SourceSync(SourceId sourceid);
        Task<ServiceResult<object>> RequestReboot(SourceId sourceId);
        ServiceResult<object> GetDigitalValue(SourceId sourceid, int number);
        ServiceResult<object> GetAnalogValue(SourceId sourceid, int number);
        ServiceResult<object> GetSerialValue(SourceId sourceid, int number);
        ServiceResult<object> SetDigitalValue(SourceId sourceid, int number, bool value);
        /// <summary>
        /// Analog values are ushort, so only 0 to 65535 can be passed.
        /// </summary>
        ServiceResult<object> SetAnalogValue(SourceId sourceid, int number, ushort value);
        ServiceResult<object> SetSerialValue(SourceId sourceid, int number, string value);
        ServiceResult<object> SetTtl(SourceId sourceId, int ttl);
        ServiceResult<object> GetTtl(SourceId sourceId);
        ServiceResult<object> SetAllTtl(int ttl);
        ServiceResult<object> GetAllTtl();
    }
}
