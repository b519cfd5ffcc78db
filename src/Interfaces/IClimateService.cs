/*
 * Service contract for climate zones. Results come wrapped as ServiceResult<object>; the list call
 * is synchronous, while the single-zone read and update return tasks.
 */
using Renravio.Core.Sub.Models;
using Renravio.Core.Sub.Models.Climate;
using System.Threading.Tasks;

namespace Renravio.Core.Sub.Interfaces
{
    public interface IClimateService
    {
        public ServiceResult<object> GetClimateZones();
        public Task<ServiceResult<object>> GetClimateZone(ClimateId climateId);
        public Task<ServiceResult<object>> UpdateClimateZone(RenravioInterfaces.Climate.ClimateZoneDto data);
    }
}
