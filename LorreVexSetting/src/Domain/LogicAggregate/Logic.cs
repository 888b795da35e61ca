/*
 * Defines a callable logic with its parameters and writes the text of a call to it.
 * CreatePredefinedLogic makes a logic with a fresh id and no parameters, and AddParameter then
 * fills them in. Serialize walks those parameters by Order, matches given values to ParameterName
 * and falls back to DefaultValue when asked. Only a parameter's ValueType changes how its value is
 * written; ParameterType and IsUserEditable are stored but not read here.
 */
using LorreVex.Share.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.Domain.LogicAggregate
{
    /// <summary>
    /// A function of the validator's customize utility that a setting can call, with its
    /// parameters. IsDefault marks the logic used by settings left on the default.
    /// </summary>
    public class Logic : Entity, IAggregateRoot
    {
        public LogicCategory Category { get; private set; }
        public ValueType TargetType { get; private set; }
        public string DisplayName { get; private set; }
        public string FunctionName { get; private set; }
        public string Description { get; private set; }
        public bool IsDefault { get; private set; }
        public bool IsInternal { get; private set; }

        private readonly List<LogicParameter> _parameters = new List<LogicParameter>();
        public IReadOnlyCollection<LogicParameter> Parameters => _parameters;

        protected Logic() { }

        /// <summary>
        /// Each call makes a new Guid, so two calls with the same arguments give two distinct
        /// logics.
        /// </summary>
        public static Logic CreatePredefinedLogic(LogicCategory category, ValueType targetType, string displayName, string functionName, string description, bool isDefault, bool isInternal)
        {
            return new Logic
            {
                Id = Guid.NewGuid(),
                Category = category,
                TargetType = targetType,
                DisplayName = displayName,
                FunctionName = functionName,
                Description = description,
                IsDefault = isDefault,
                IsInternal = isInternal,
            };
        }

        /// <summary>
        /// Parameters are appended as given, with no check for a repeated name or Order. Serialize
        /// sorts by Order, and OrderBy keeps insertion order for equal values.
        /// </summary>
        public void AddParameter(string displayName, string parameterName, ParameterType parameterType, ValueType valueType, bool isUserEditable, int order, string defaultValue)
        {
            _parameters.Add(new LogicParameter(displayName, parameterName, parameterType, valueType, isUserEditable, order, defaultValue));
        }

        /// <summary>
        /// Writes the call of this logic: its function name and the parameters in their order as
        /// "name: value". A parameter without a given value takes its default when useDefaultValues
        /// is set and is left out otherwise; quoteStrings puts String values in double quotes.
        /// Example: "score_by_ratio(tolerance: 0.5)".
        /// </summary>
        public (string FunctionName, string Logic) Serialize(IEnumerable<(string Name, string Value)> parameterValues, bool quoteStrings, bool useDefaultValues)
        {
            // Given values are keyed by name, and the last pair wins when a name repeats. A null
            // sequence counts as empty, and a pair whose Name is null makes ToDictionary throw.
            var given = (parameterValues ?? Enumerable.Empty<(string Name, string Value)>())
                .GroupBy(x => x.Name)
                .ToDictionary(x => x.Key, x => x.Last().Value);

            var arguments = new List<string>();
            foreach (var parameter in _parameters.OrderBy(x => x.Order))
            {
                // A given value wins even when it is null; the parameter is then dropped and no
                // default is used.
                var value = given.TryGetValue(parameter.ParameterName, out var v) ? v
                    : useDefaultValues ? parameter.DefaultValue : null;
                if (value == null)
                {
                    continue;
                }

                if (quoteStrings && parameter.ValueType == ValueType.String)
                {
                    // Backslashes are escaped before quotes, so the backslash added in front of
                    // each quote is not doubled again. For example, the value a"b becomes "a\"b".
                    value = "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                }

                arguments.Add($"{parameter.ParameterName}: {value}");
            }

            // Take FunctionName fn with parameters limit (Order 1, default 10) and mode (Order 2,
            // String, no default), and only mode given as x. With both flags set this gives
            // fn(limit: 10, mode: "x"), and with no arguments left the text is fn().
            return (FunctionName, $"{FunctionName}({string.Join(", ", arguments)})");
        }
    }

    public class LogicParameter
    {
        public string DisplayName { get; private set; }
        public string ParameterName { get; private set; }
        public ParameterType ParameterType { get; private set; }
        public ValueType ValueType { get; private set; }
        public bool IsUserEditable { get; private set; }
        public int Order { get; private set; }
        public string DefaultValue { get; private set; }

        protected LogicParameter() { }
        public LogicParameter(string displayName, string parameterName, ParameterType parameterType, ValueType valueType, bool isUserEditable, int order, string defaultValue)
        {
            DisplayName = displayName;
            ParameterName = parameterName;
            ParameterType = parameterType;
            ValueType = valueType;
            IsUserEditable = isUserEditable;
            Order = order;
            DefaultValue = defaultValue;
        }
    }
}
