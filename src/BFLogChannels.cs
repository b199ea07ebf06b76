/// <summary>
/// Severity levels for log messages.
/// </summary>
public enum BFLogType
{
    Info,
    Warning,
    Error,
}

/// <summary>
/// These are numeric logging channel ids. Each constant needs its own unique value.
/// </summary>
public static class Channels
{
    public const int UXState = 0;
    public const int SimEvents = 1;
    public const int SimCommands = 2;   // Shows commands that ux has sent to sim along with their parameters.
    public const int Temp = 3;          // Temp debugging stuff                    
    public const int Sound = 4;         // Audio information
    public const int Server = 5;        // Server communication/logic
    public const int Warnings = 6;
    public const int Assets = 7;        // Logging for prefabs and the like
    public const int Stats = 8;         // Log stat calculations
    public const int UI = 9;            // UI component messages
    public const int Combat = 10;       // Events and logging related to Combat
    public const int BattleSim = 11;    // Battle Simulation information
    public const int BuilderSim = 12;   // Builder Simulation information
    public const int Pathing = 13;      // Pathing more detailed messages
    public const int ProtoData = 14;    // Data on proto data caching
    public const int Codex = 15;        // Unit and building info requests
    public const int AI = 16;           // AI information
    public const int Input = 17;        // Input handling
    public const int AITargeting = 18;  // AI Target decision (Scenario Units & Templates)
    public const int AIState = 19;      // AI State decision (Scenario Units & Templates)
    public const int PathingVerbose = 20;   // Extremely verbose for pathing
    public const int Sim = 21;              // Extremely verbose for sim
    public const int Abilities = 22;    // Ability logs
    public const int Quests = 23;       // Quest logs
}
