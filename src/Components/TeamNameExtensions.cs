namespace Mosaik.Components
{
    public static class TeamNameExtensions
    {
        /// <summary>The name of a team as shown to users (see Team.ToTeamDisplayName).</summary>
        public static string ToTeamDisplayName(this string teamName) => Team.ToTeamDisplayName(teamName);
    }
}
