/*
 * Plain settable fields for one Bluetooth device: name, address, type, Rssi and paired flag.
 */
using System;

namespace DalroNia.Models.Bluetooth
{
	public class BluetoothDevice
	{
		public string Name { get; set; }

		public string Address { get; set; }

		public string Type { get; set; }

		public short Rssi { get; set; }

		public bool Paired { get; set; }
	}
}
