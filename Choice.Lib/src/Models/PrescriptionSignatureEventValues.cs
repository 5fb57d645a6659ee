/*
 * A positional record grouping a certificate thumbprint, prescription id, event token and machine
 * name for one signature event.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public record PrescriptionSignatureEventValues(
        string certThumbprint,
        string prescriptionId,
        string eventToken,
        string machineName
    ) { }
}
