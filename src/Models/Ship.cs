/*
 * Holds a client's ship with its engines. The Engines list is not stored by the LocalModel SQL
 * builders; engines are kept as separate Engine rows carrying ShipId.
 */
using System;
using System.Collections.Generic;

namespace ServiceTimesheet.App.Native.Models
{
	public class Ship : LocalModel
	{
		public int Id { get; set; }
		public string Naam { get; set; }
		public string SolasSerialNumber { get; set; }
		public int CreatedBy { get; set; }
		public string CreateDate { get; set; }
		public Nullable<int> ModifiedBy { get; set; }
		public string ModifyDate { get; set; }
		public int ClientId { get; set; }
		public List<Engine> Engines { get; set; }
	}
}
