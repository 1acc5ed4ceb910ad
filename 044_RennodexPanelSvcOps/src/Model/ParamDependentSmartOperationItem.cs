/*
 * Base for operation items bound to one instrument parameter, holding its ParamId, the
 * Assigned-or-Measured choice and an optional value text. GetTargetValue converts that text to the
 * parameter's own type through ParseValue, or else copies a value from the source parameter.
 * ParseValue falls back to evaluating the text as an expression over the processing variables.
 * Those variables come from whoever handles the two events; with no handler, GetVariable returns
 * null and Variables is treated as empty.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.Json.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.SvcOps.Helpers;

namespace Rennodex.Panel.SvcOps.Model
{
	public abstract class ParamDependentSmartOperationItem : SmartOperationItem, IVariableDependentProcessingItem
	{
		public const string ParamIdPropertyName = "ParamId";

		private ParamId _paramId = new ParamId();
		public ParamId ParamId
		{
			get => _paramId;
			set => SetProperty(ref _paramId, value, ParamIdPropertyName);
		}

		public const string ParamTypePropertyName = "ParamType";

		private ParamType _paramType = ParamType.Measured;
		public ParamType ParamType
		{
			get => _paramType;
			set => SetProperty(ref _paramType, value, ParamTypePropertyName);
		}

		public const string ValuePropertyName = "Value";

		private string _value;
		public string Value
		{
			get => _value;
			set => SetProperty(ref _value, value, ValuePropertyName);
		}

		/// <summary>
		/// Non-empty Value text wins over the source parameter; when falling back, any ParamType
		/// other than Assigned reads Measured, and a missing source gives null.
		/// </summary>
		protected object GetTargetValue(Param param)
		{
			if (!string.IsNullOrEmpty(Value))
			{
				return ParseValue(Value, param.Info.Type);
			}

			var source = ParamId?.Param;
			if (source == null)
				return null;

			switch (ParamType)
			{
				case ParamType.Assigned:
					return source.Assigned;

				default:
					return source.Measured;
			}
		}

		protected object ParseValue(string text, Type type)
		{
			if (!IsNumeric(type))
			{
				return Serializer.ToValue(text, type);
			}

			try
			{
				return Serializer.ToValue(text, type);
			}
			catch (FormatException)
			{
				// Text for a numeric type that the serializer rejects with FormatException is
				// evaluated as an expression; variables with an empty id are skipped, and a later
				// duplicate id overwrites an earlier one.
				var values = new Dictionary<string, double>();
				foreach (var variable in Variables ?? System.Linq.Enumerable.Empty<ProcessingVariable>())
				{
					if (!string.IsNullOrEmpty(variable.Id))
						values[variable.Id] = variable.Value;
				}

				// An array result becomes a list of converted elements; otherwise the text is
				// evaluated as a single value.
				var arr = ExpressionEvaluator.EvaluateArray(text, values);
				if (arr != null)
				{
					return arr.Select(v => FromDouble(v, type)).ToList();
				}

				var value = ExpressionEvaluator.Evaluate(text, values);
				return FromDouble(value, type);
			}
		}

		/// <summary>
		/// String targets get invariant formatting (2.5 becomes "2.5"), and bool is true for any
		/// non-zero value. Enums and integer types round half away from zero, so 2.5 gives 3 and
		/// -2.5 gives -3.
		/// </summary>
		protected static object FromDouble(double value, Type type)
		{
			if (type == typeof(string))
				return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (type == typeof(bool))
			{
				return value != 0;
			}

			if (type.IsEnum)
			{
				return Enum.ToObject(type, (long)Math.Round(value, MidpointRounding.AwayFromZero));
			}

			// Convert.ChangeType throws OverflowException when the rounded value does not fit the
			// type, for example 300 for byte.
			if (IsInteger(type))
			{
				return Convert.ChangeType(Math.Round(value, MidpointRounding.AwayFromZero), type,
					System.Globalization.CultureInfo.InvariantCulture);
			}

			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static bool IsInteger(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(short) ||
				type == typeof(byte) || type == typeof(uint) || type == typeof(ulong) ||
				type == typeof(ushort) || type == typeof(sbyte);
		}

		private static bool IsNumeric(Type type)
		{
			return IsInteger(type) || type == typeof(double) || type == typeof(float) ||
				type == typeof(decimal) || type == typeof(bool) || type.IsEnum;
		}

		protected static bool TryGetDouble(object value, out double result)
		{
			result = 0;
			// Null, strings and collections are refused, and any conversion failure also returns
			// false, leaving result at 0.
			if (value == null || value is string || value is System.Collections.IEnumerable)
				return false;

			try
			{
				result = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
				return true;
			}
			catch
			{
				return false;
			}
		}

		protected static string ValueToString(object value)
		{
			// A single value is wrapped in a one-element array so the serializer always gets a
			// sequence; a string, being enumerable, passes as it is.
			return value != null ? Serializer.ToString(value as System.Collections.IEnumerable ?? new[] { value }) : null;
		}

		public event Func<IVariableDependentProcessingItem, string, ProcessingVariable> OnGetVariable = null;
		public event Func<IVariableDependentProcessingItem, IEnumerable<ProcessingVariable>> OnGetVariables = null;

		[JsonIgnore]
		public IEnumerable<ProcessingVariable> Variables => OnGetVariables?.Invoke(this);

		protected ProcessingVariable GetVariable(string id)
		{
			return OnGetVariable?.Invoke(this, id);
		}

	}
}
