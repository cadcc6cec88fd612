using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace zalbera.services.canvas.serialization
{
    /// <summary>
    /// Custom JSON contract resolver that sets all object properties
    /// <see cref="Required.Always"/> by default.
    /// </summary>
    /// <remarks>
    /// This makes parsing fail for all JSON with missing required properties.
    /// </remarks>
    internal class JsonRequirePropertyResolver : DefaultContractResolver
    {
        #region Methods

        /// <inheritdoc />
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            // The base contract is built first so that only the item-level default changes.
            // Attribute settings such as Required.Default on a single property still override this
            // default.
            var contract = base.CreateObjectContract(objectType);
            // With this default, a missing property makes deserialization throw, and so does a
            // null value.
            contract.ItemRequired = Required.Always;
            return contract;
        }

        #endregion
    }
}
