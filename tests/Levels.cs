namespace ThermoFisher.CommonCore.Regression.Tests
{
    using ThermoFisher.CommonCore.Data.Business;

    internal static class Levels
    {
        /// <summary>
        /// Builds one level per row: the row's first value is the base amount, and every later
        /// value is the response of one replicate at that amount.
        /// </summary>
        public static ItemCollection<LevelReplicates> Of(params double[][] rows)
        {
            var levels = new ItemCollection<LevelReplicates>();
            foreach (var row in rows)
            {
                var level = new LevelReplicates { BaseAmount = row[0] };
                for (var i = 1; i < row.Length; i++)
                {
                    level.Add(new Replicate { Amount = row[0], Response = row[i] });
                }

                levels.Add(level);
            }

            return levels;
        }
    }
}
