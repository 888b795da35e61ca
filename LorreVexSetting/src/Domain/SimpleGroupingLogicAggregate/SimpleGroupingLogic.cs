/*
 * Describes a grouping built from four existing logics, held only by id, and the user-facing
 * parameters that feed them. Each SimpleGroupingLogicParameter has a default value and a list of
 * ParameterMappingTarget entries. Each entry names which core logic, by GroupingLogicType, and
 * which of its parameters receives the value. Everything is set in the constructors, and the types
 * expose no methods to change it afterwards.
 */
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Share.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.Domain.SimpleGroupingLogicAggregate
{
    /// <summary>
    /// A grouping made of four core logics (group, compare, sort each model) and the few
    /// parameters a user fills in, each handed on to parameters of the core logics.
    /// </summary>
    public class SimpleGroupingLogic : Entity, IAggregateRoot
    {
        public ValueType TargetType { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public Guid GroupingLogicId { get; private set; }
        public Guid CompareLogicId { get; private set; }
        public Guid SortLogicForFirstModelId { get; private set; }
        public Guid SortLogicForSecondModelId { get; private set; }

        private readonly List<SimpleGroupingLogicParameter> _parameters = new List<SimpleGroupingLogicParameter>();
        public IReadOnlyCollection<SimpleGroupingLogicParameter> Parameters => _parameters;

        protected SimpleGroupingLogic() { }
        public SimpleGroupingLogic(ValueType targetType, string displayName, string description,
            Logic groupingLogic, Logic compareLogic, Logic sortLogicForFirstModel, Logic sortLogicForSecondModel,
            IEnumerable<SimpleGroupingLogicParameter> parameters)
        {
            // A new Guid is made per construction. Only the Ids of the four Logic objects are
            // copied, so a null logic throws when its Id is read, and the objects themselves are
            // not kept.
            Id = Guid.NewGuid();
            TargetType = targetType;
            DisplayName = displayName;
            Description = description;
            GroupingLogicId = groupingLogic.Id;
            CompareLogicId = compareLogic.Id;
            SortLogicForFirstModelId = sortLogicForFirstModel.Id;
            SortLogicForSecondModelId = sortLogicForSecondModel.Id;
            // The parameters are copied into the private list once, so later changes to the passed
            // sequence do not reach it. Neither target names nor value types are checked against
            // the core logics.
            _parameters.AddRange(parameters);
        }
    }

    public class SimpleGroupingLogicParameter
    {
        public string DisplayName { get; private set; }
        public string DefaultValue { get; private set; }
        public int DisplayOrder { get; private set; }
        public ValueType ValueType { get; private set; }

        private readonly List<ParameterMappingTarget> _mappingTarget = new List<ParameterMappingTarget>();
        public IReadOnlyCollection<ParameterMappingTarget> MappingTarget => _mappingTarget;

        protected SimpleGroupingLogicParameter() { }
        public SimpleGroupingLogicParameter(string displayName, string defaultValue, int displayOrder, ValueType valueType, IEnumerable<ParameterMappingTarget> mappingTarget)
        {
            DisplayName = displayName;
            DefaultValue = defaultValue;
            DisplayOrder = displayOrder;
            ValueType = valueType;
            // One parameter can feed several core logics: targets (Compare, tolerance) and
            // (Grouping, tolerance) hand the same value to both.
            _mappingTarget.AddRange(mappingTarget);
        }
    }

    /// <summary>
    /// The parameter of one core logic that a simple grouping parameter's value goes to.
    /// </summary>
    public class ParameterMappingTarget
    {
        public GroupingLogicType LogicType { get; private set; }
        public string ParameterName { get; private set; }

        protected ParameterMappingTarget() { }
        public ParameterMappingTarget(GroupingLogicType logicType, string parameterName)
        {
            LogicType = logicType;
            ParameterName = parameterName;
        }
    }
}
