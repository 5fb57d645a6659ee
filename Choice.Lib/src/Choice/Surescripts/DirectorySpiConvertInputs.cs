/*
 * Immutable pair of old and new SPI strings for a conversion.
 */
namespace Choice.Surescripts;

public record DirectorySpiConvertInputs(
    string oldSpi,
    string newSpi
    );
