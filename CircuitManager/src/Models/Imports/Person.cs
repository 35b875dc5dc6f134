/*
 * Carries an imported person's display name, bound to the JSON property displayName.
 */
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports
{
    public class Person
    {

        public Person() { }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
    }
}
