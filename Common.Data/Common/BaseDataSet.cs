using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>A test's data; stored as JSON of the members marked JsonProperty.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseDataSet : PropertyChangeHelper, IDataSet
    {
        protected BaseDataSet(TestId testId)
        {
            TestId = testId;
        }

        public TestId TestId { get; }

        public abstract bool HasData { get; }

        public object DatabaseId { get; set; }
    }
}
