// Stand-in for BepInEx, the plug-in loader: the plug-in attributes, its base class and config entries.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute
	{
		public string GUID { get; } = GUID;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags) : Attribute
	{
		public enum DependencyFlags
		{
			HardDependency = 1,
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour { }

	public static class Utility
	{
		public static bool IsNullOrWhiteSpace(this string self) => string.IsNullOrWhiteSpace(self);
	}
}

namespace BepInEx.Configuration
{
	public abstract class AcceptableValueBase
	{
		public abstract object Clamp(object value);
	}

	public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
	{
		public override object Clamp(object value) =>
			minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
	}

	public class ConfigDefinition(string section, string key)
	{
		public string Section { get; } = section;
		public string Key { get; } = key;
	}

	public abstract class ConfigEntryBase(ConfigDefinition definition, object defaultValue, AcceptableValueBase acceptableValues, string description)
	{
		public ConfigDefinition Definition { get; } = definition;
		public object DefaultValue { get; } = defaultValue;
		public string Description { get; } = description;
		protected AcceptableValueBase AcceptableValues { get; } = acceptableValues;
		public abstract object BoxedValue { get; set; }
		public event EventHandler SettingChanged;

		protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);

		/// <summary>Numbers, booleans, enums, and types built from a comma separated list of strings.</summary>
		public void SetSerializedValue(string value)
		{
			var type = BoxedValue.GetType();
			BoxedValue = type.IsEnum ? Enum.Parse(type, value, true)
				: typeof(IConvertible).IsAssignableFrom(type) ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture)
				: Activator.CreateInstance(type, value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
		}
	}

	public class ConfigEntry<T>(ConfigDefinition definition, T defaultValue, AcceptableValueBase acceptableValues, string description)
		: ConfigEntryBase(definition, defaultValue, acceptableValues, description)
	{
		private T _value = defaultValue;

		public T Value
		{
			get => _value;
			// Raises SettingChanged on every set, even when the value does not change; BepInEx
			// raises it only when the value changes.
			set
			{
				_value = AcceptableValues == null ? value : (T)AcceptableValues.Clamp(value);
				OnSettingChanged();
			}
		}

		public override object BoxedValue { get => Value; set => Value = (T)value; }
	}
}
