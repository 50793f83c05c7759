/*
 * Holds a five-field cron schedule as separate strings plus an enabled flag, serialized by
 * MessagePack under the integer keys 0 to 5. Renumbering a key breaks reading data already written
 * with the old numbers.
 */
using System;
using MessagePack;
using Mosaik.Schema;

namespace GraphDB.Schema
{
    [MessagePackObject]
    public class CronExpression
    {
        [Key(0)]
        public string Minutes { get; set; }

        [Key(1)]
        public string Hours { get; set; }

        [Key(2)]
        public string Days { get; set; }

        [Key(3)]
        public string Months { get; set; }

        [Key(4)]
        public string Weekdays { get; set; }

        [Key(5)]
        public bool Enabled { get; set; }

        /// <summary>
        /// MessagePack calls this when deserializing; until the keys are filled in, every string is
        /// null and Enabled is false.
        /// </summary>
        [SerializationConstructor]
        public CronExpression()
        {
        }

        public CronExpression(string expression, bool enabled)
        {
            // Splits on single spaces only, so "0 9 * * 1" yields exactly five fields, while a
            // double space or a tab changes the count and throws; a null expression fails in Split
            // before this check is reached.
            string[] expressions = expression.Split(' ');
            if (expressions.Length != 5)
            {
                throw new Exception("Cron expression '" + expression + "' is malformed.");
            }

            this.Minutes = expressions[0];
            this.Hours = expressions[1];
            this.Days = expressions[2];
            this.Months = expressions[3];
            this.Weekdays = expressions[4];
            this.Enabled = enabled;
        }

        public string ToDescription()
        {
            return CronExpressionDescriptor.GetDescription(
                this,
                CronExpressionDescriptor.DescriptionTypeEnum.FULL);
        }
    }
}
