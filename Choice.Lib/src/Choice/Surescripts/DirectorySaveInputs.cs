/*
 * Immutable eleven-field input for a save; LoadDate and Active stay strings, while the provider
 * IDs are ints.
 */
namespace Choice.Surescripts;

public record DirectorySaveInputs(
    string Active,
    int BillingProviderID,
    string DEA,
    string LicenseNumber,
    string LoadDate,
    string Location,
    string LocationID,
    int ProviderID,
    int ServiceLevel,
    int SpecialtyLevel,
    string Supervisor
    );
