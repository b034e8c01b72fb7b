using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// A custom entity type an extension builds (SOLNOTECTypeDefinition): its properties and available values are added,
    /// then Create registers it with the entity, and Remove takes it away.
    /// </summary>
    public interface ICPLLCTypeDefinition
    {
        string Name { get; set; }

        void AddEnumAvailableValues<T>();
        void AddAvailableValues(List<string> availableValues);
        void AddProperty(string name, string typeRef);
        void AddProperty<T>(string name, string typeRef = null, string itemTypeRef = null, string rangeProperty = null, string relativeRange = null, string availableValues = null, string units = null);
        void Create();
        void Remove();
    }
}
