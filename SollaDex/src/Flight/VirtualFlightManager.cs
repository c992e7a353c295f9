/*
 * After the base reset, any flight whose POS records all lack IMU data has attitude computed
 * through POSManager.CalculateIMU, once for each direction's POS list.
 */
using System.Linq;
using SollaDex.Device;
using SollaDex.POS;


namespace SollaDex.Flight
{
    /// <summary>
    /// 视频测绘架次管理器
    /// </summary>
    public class VirtualFlightManager : BaseFlightManager
    {
        public VirtualFlightManager(IDevice device)
            : base(device)
        {
        }

        protected override void ResetFlight()
        {
            base.ResetFlight();

            foreach (var flight in Flights)
            {
                // All is also true for a flight with no POS at all, so such a flight still runs
                // the calculation on its empty lists.
                if (flight.GetAllPOS().All(x => !x.HasIMU)) //没有姿态数据，则解算
                {
                    flight.DicPOS.Values.ToList().ForEach(x => { POSManager.CalculateIMU(x); });
                }
            }
        }
    }
}
