using System.Collections.Generic;

/// <summary>
/// A container class to store raw configuration data
/// </summary>
public class ConfigurationDataRaw {
	/// <summary>
	/// Map from file name to the raw string of a file
	/// </summary>
	public Dictionary<string, string> files;

	public ConfigurationDataRaw() {
		files = new Dictionary<string, string>();
	}

	/// <summary>
	/// Returns null when no file of that name is stored.
	/// </summary>
	public string GetConfigurationFile(string name) {
		string raw = null;
		files.TryGetValue(name, out raw);
		return raw;
	}
}
