namespace Obdenix.HUB.Setup.Models
{
    /// <summary>
    /// Zustand der HUB-Datenbank hinsichtlich ihrer Zugehörigkeit zu einer Obdenix-Installation.
    /// </summary>
    public enum DatabaseContent
    {
        /// <summary>Die Datenbank existiert nicht.</summary>
        Missing,
        /// <summary>Die Datenbank ist vorhanden, aber leer.</summary>
        Empty,
        /// <summary>Die Datenbank enthält Daten einer Obdenix-HUB-Installation.</summary>
        ObdenixHub,
        /// <summary>Die Datenbank enthält Objekte, die nicht von Obdenix stammen.</summary>
        Foreign,
    }
}
