namespace PelreNor.Rolling;

public sealed partial record TestScenario
{
    /// <summary>True when the scenario says how the attack lands (a hit, a miss or a critical), so
    /// the attack is not rolled.</summary>
    public bool ForcesAttack => Hit is not null || Critical is not null;
}
