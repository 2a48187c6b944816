/*
 * Pairs a power supply number with the port it maps to, both settable.
 */
namespace WDEnclosure
{
    /**
     * PSU info 
     */
	public class PowerSupplyMapEntry
	{
		public int Number { get; set; }
		public int Port { get; set; }

        public PowerSupplyMapEntry(int number, int port)
		{
            Number = number;
            Port = port;
		}
	}
}
