/*
 * Sets ItemRequired to Always on every object contract, so each member is required by default; a
 * property's own Required setting still takes precedence.
 */
using Newtonsoft.Json.Serialization;

namespace Crestron.Zalbera.Canvas.serialization
{
    class JsonRequirePropertyResolver :
        DefaultContractResolver
    {
        protected override JsonObjectContract CreateObjectContract(System.Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);

            contract.ItemRequired = Newtonsoft.Json.Required.Always;

            return contract;
        }
    }
}
