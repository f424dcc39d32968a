/*
 * Reply shape for a product group: a status code, a message and a JTariff list.
 */
using System.Collections.Generic;

namespace RalriNia.Model.Authentication
{
	public class JProductGroup
    {
		public int status { get; set; }
		public string message { get; set; }
		public List<JTariff> products { get; set; }
    }
}
