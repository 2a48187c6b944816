/*
 * Carries one sensor reading with its identity: numeric id, name, model, serial number and an
 * integer value, all settable so a serializer can fill them.
 */
namespace WDEnclosure
{
	using System;
	public class SensorInfo 
	{
		public int Id { get; set; }
		
		public String Name { get; set; }

		public String Model { get; set; }

		public String SerialNum { get; set; }

		public int Value { get; set; }

		//need JSON deserialization
		public SensorInfo() {}

		public SensorInfo(int id, String name, String model, String serialNum, int value)
		{
			this.Id = id;
			this.Name = name;
			this.Model = model;
			this.SerialNum = serialNum;
			this.Value = value;
		}
	}
}
