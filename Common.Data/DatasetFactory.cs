using System;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data
{
    public static class DatasetFactory
    {
        /// <summary>An empty data set of the test's type.</summary>
        public static IDataSet CreateDataSet(TestId testId, ISession owner, long? databaseId = null)
        {
            switch (testId)
            {
                // The three audiometry tests share one data set type, and the test id passed in
                // tells them apart.
                case TestId.Aud:
                case TestId.TradVisualReinforcementAudiometry:
                case TestId.VraScreening:
                    return new AudiometryDataSet(testId) { DatabaseId = databaseId };
                default:
                    // Any other test throws rather than returning null.
                    throw new NotSupportedException("No data set for test " + testId);
            }
        }
    }
}
