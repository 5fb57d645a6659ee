/*
 * Record grouping patient, prescription, message and pharmacy values fixed at creation with
 * later-settable url, certificate bytes, error and flag.
 */
namespace Choice.Lib.Models.Surescripts
{
	public record CancelPrescriptionInfo
	{
		public string patient_id { get; init; }

		public int prescription_id { get; init; }

		public string message_id { get; init; }

		public string message_body { get; init; }

		public string pharmacy_name { get; init; }

		/// <summary>
		/// Unlike the init-only properties above, these four can be changed after construction.
		/// </summary>
		public string url { get; set; }

		public byte[] certificatePfx { get; set; }

		public string error_message { get; set; }

		public string surescriptsFlag { get; set; }
	}
}
