/*
 * Declares DataSet types whose constructors only name their tables. Each subclass passes its table
 * names to TableSet, which creates them empty and in the given order, so the first name listed
 * becomes Tables[0].
 */
using System.Data;

namespace Report1
{
    /// <summary>
    /// The typed DataSets the views and print reports fill: each holds its named tables, whose
    /// columns DataTable.Load makes from the query.
    /// </summary>
    public class TableSet : DataSet
    {
        protected TableSet(params string[] tables)
        {
            // Tables.Add(string) creates an empty DataTable with that name. A name passed twice
            // would throw DuplicateNameException, so each list must hold distinct names.
            foreach (string t in tables)
                Tables.Add(t);
        }
    }

    public class dsProduct : TableSet
    {
        /// <summary>
        /// Eight tables, from dtPreBf at index 0 through dtTotal at index 7.
        /// </summary>
        public dsProduct() : base("dtPreBf", "dtPostBf", "dtPreLunch", "dtPostLunch", "dtPreDinner", "dtPostDinner", "dtBedTime", "dtTotal") { }
    }

    public class DataSetAvg : TableSet
    {
        public DataSetAvg() : base("dtAverage", "dtAverageWeek") { }
    }

    public class dsDailyLine : TableSet
    {
        public dsDailyLine() : base("dtDailyLine") { }
    }

    public class dsHourly : TableSet
    {
        public dsHourly() : base("dtHourly") { }
    }

    public class dsTestFreq : TableSet
    {
        public dsTestFreq() : base("dtTestFreq") { }
    }

    public class dsDistribution : TableSet
    {
        public dsDistribution() : base("dtDistribution") { }
    }

    public class dsUserInfo : TableSet
    {
        public dsUserInfo() : base("dtCurReportInfo") { }
    }

    public class dsGrid : TableSet
    {
        public dsGrid() : base("dtRawDate") { }
    }

    public class dsSummary : TableSet
    {
        public dsSummary() : base("dtSumStatistics", "dtSumRaw") { }
    }
}
