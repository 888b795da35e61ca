/*
 * Seeds the setting database from two JSON templates in templateDir, but only when it holds no
 * logics yet. The first template creates predefined logics with their parameters, and they are
 * saved at once. The second template creates simple grouping logics, each built from a parameter
 * list and four of those saved logics, looked up by category, target type and function name. The
 * private classes mirror the JSON shape. The converters turn display-name strings into Enumeration
 * values, so the JSON text must match those names.
 */
using LorreVex.Setting.Domain.LogicAggregate;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using LorreVex.Share.Domain;
using LorreVex.Setting.Domain.SimpleGroupingLogicAggregate;
using ValueType = LorreVex.Setting.Domain.ElementTypeAggregate.ValueType;

namespace LorreVex.Setting.Infrastructure
{
    public class SettingContextSeed
    {
        /// <summary>
        /// プリセット追加メソッド
        /// </summary>
        public void Seed(SettingContext context, IServiceProvider services, IWebHostEnvironment env, string templateDir, Microsoft.Extensions.Logging.ILogger<SettingContextSeed> logger)
        {
            // Only Logics is checked: if any logic row exists, both templates are skipped,
            // including the grouping logics.
            if (context.Logics.Any())
            {
                return;
            }

            // Reads the whole template as UTF-8 text; StreamReader throws if the file is missing
            // under templateDir.
            using (StreamReader sr = new StreamReader(Path.Combine(templateDir, "preset_logic.json"), System.Text.Encoding.GetEncoding("utf-8")))
            {
                string json = sr.ReadToEnd();
                // JsonProperty maps the camelCase keys, and the JsonConverter attributes on the
                // DTO properties parse the enumeration fields.
                List<PresetLogicElement> logics = JsonConvert.DeserializeObject<List<PresetLogicElement>>(json);

                foreach (var dto in logics)
                {
                    // ロジック作成
                    var logic = Logic.CreatePredefinedLogic(dto.Category, dto.TargetType, dto.DisplayName, dto.FunctionName, dto.Description, dto.IsDefault, dto.IsInternal);
                    // パラメータ作成
                    foreach (var param in dto.Parameters)
                    {
                        // Parameters are added in file order; Order is passed through as written,
                        // so it is not renumbered here.
                        logic.AddParameter(param.DisplayName, param.ParameterName, param.ParameterType, param.ValueType, param.IsUserEditable, param.Order, param.DefaultValue);
                    }

                    // Add only tracks the entity; nothing reaches the database until
                    // SaveChangesAsync.
                    context.Logics.Add(logic);
                }
                // This save has to come before the grouping section, whose lookups query the
                // database and would not see logics that are only tracked. Wait blocks the thread,
                // and a failure surfaces wrapped in an AggregateException.
                context.SaveChangesAsync().Wait();
            }

            using (StreamReader sr = new StreamReader(Path.Combine(templateDir, "simple_grouping_logic.json"), System.Text.Encoding.GetEncoding("utf-8")))
            {
                string json = sr.ReadToEnd();
                List<SimpleGroupingLogicElement> simpleGroupingLogics = JsonConvert.DeserializeObject<List<SimpleGroupingLogicElement>>(json);

                foreach (var elem in simpleGroupingLogics)
                {
                    // ロジック設定のパラメータ追加
                    List<SimpleGroupingLogicParameter> parameters = new List<SimpleGroupingLogicParameter>();
                    // Each JSON parameter becomes one SimpleGroupingLogicParameter, carrying its
                    // list of mapping targets.
                    foreach (var param in elem.Parameters)
                    {
                        var mappingTarget = new List<ParameterMappingTarget>();
                        // Each target pairs a grouping logic type with a parameter name; an empty
                        // mappingTarget array gives an empty list.
                        foreach (var target in param.MappingTarget)
                        {
                            mappingTarget.Add(
                                new ParameterMappingTarget(
                                    target.LogicType,
                                    target.ParameterName
                                )
                            );
                        }

                        parameters.Add(
                            new SimpleGroupingLogicParameter(
                                param.DisplayName,
                                param.DefaultValue,
                                param.DisplayOrder,
                                param.ValueType,
                                mappingTarget
                            )
                        );
                    }

                    // コアロジック生成
                    var logicForGroup = context.Logics.Where(b => b.Category == LogicCategory.Compare && b.TargetType == elem.TargetType && b.FunctionName == elem.CoreLogics.Grouping).First();
                    // Both the grouping and the compare logic are taken from the Compare category,
                    // while the two sort logics come from Sort. For example, an element with
                    // targetType T and compare "f" gets the Compare logic whose target type is T
                    // and whose function name is "f". First throws InvalidOperationException when
                    // nothing matches, and takes the first row when several do.
                    var logicForCompare = context.Logics.Where(b => b.Category == LogicCategory.Compare && b.TargetType == elem.TargetType && b.FunctionName == elem.CoreLogics.Compare).First();
                    // The first and second model sorts are looked up separately, so each name
                    // needs its own Sort logic for the same target type.
                    var logicSortFirst = context.Logics.Where(b => b.Category == LogicCategory.Sort && b.TargetType == elem.TargetType && b.FunctionName == elem.CoreLogics.SortForFirstModel).First();
                    var logicSortSecond = context.Logics.Where(b => b.Category == LogicCategory.Sort && b.TargetType == elem.TargetType && b.FunctionName == elem.CoreLogics.SortForSecondModel).First();

                    // グルーピングのまとめロジックを登録
                    var logic = new SimpleGroupingLogic(
                        elem.TargetType,
                        elem.DisplayName,
                        elem.Description,
                        logicForGroup,
                        logicForCompare,
                        logicSortFirst,
                        logicSortSecond,
                        parameters
                    );

                    // Every grouping logic in the template is only tracked here, then written by
                    // the single save below.
                    context.SimpleGroupingLogics.Add(logic);
                }

                context.SaveChangesAsync().Wait();
            }
        }

        // ロジックカテゴリのコンバーター
        private class LogicCategoryConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(LogicCategory);
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // For a JSON null, reader.Value is null and ToString throws. A number is turned
                // into its digit text, which then has to match a display name.
                var str = reader.Value.ToString();
                // The string must equal a display name of LogicCategory exactly (case-sensitive);
                // Enumeration.FromDisplayName throws InvalidOperationException for any other.
                return Enumeration.FromDisplayName<LogicCategory>(str);
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // The DTOs are only read, never serialized, so writing is refused.
                throw new NotSupportedException();
            }
        }

        // 項目の値の種類のコンバーター
        private class ValueTypeConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ValueType);
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // As with the category converter, the text must match a ValueType display name
                // exactly.
                var str = reader.Value.ToString();
                return Enumeration.FromDisplayName<ValueType>(str);
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        // パラメータの種類のコンバーター
        private class ParameterTypeConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ParameterType);
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The text must match a ParameterType display name exactly.
                var str = reader.Value.ToString();
                return Enumeration.FromDisplayName<ParameterType>(str);
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        // グルーピングロジック種類のコンバーター
        private class GroupingLogicTypeConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(GroupingLogicType);
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // An empty string fails at str[0] with an IndexOutOfRangeException.
                var str = reader.Value.ToString();
                // 先頭文字を大文字にして編集済みを「Edited」にする
                str = char.ToUpper(str[0]) + str.Substring(1);
                // Only the first character changes: "edited" becomes "Edited", while "eDITED"
                // becomes "EDITED" and still has to match a display name.
                return Enumeration.FromDisplayName<GroupingLogicType>(str);
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        // 定義済みロジックパラメータ定義クラス
        private class PresetLogicParameter
        {
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }
            [JsonProperty("parameterName")]
            public string ParameterName { get; set; }
            [JsonProperty("defaultValue")]
            public string DefaultValue { get; set; }
            /// <summary>
            /// Parsed through ParameterTypeConverter from its display-name text.
            /// </summary>
            [JsonProperty("parameterType"), JsonConverter(typeof(ParameterTypeConverter))]
            public ParameterType ParameterType { get; set; }
            /// <summary>
            /// Parsed through ValueTypeConverter, which also handles targetType elsewhere.
            /// </summary>
            [JsonProperty("valueType"), JsonConverter(typeof(ValueTypeConverter))]
            public ValueType ValueType { get; set; }
            /// <summary>
            /// Passed to AddParameter unchanged.
            /// </summary>
            [JsonProperty("order")]
            public int Order { get; set; }
            [JsonProperty("isUserEditable")]
            public bool IsUserEditable { get; set; }
        }

        // 定義済みロジック定義クラス
        private class PresetLogicElement
        {
            [JsonProperty("category"), JsonConverter(typeof(LogicCategoryConverter))]
            public LogicCategory Category { get; set; }
            /// <summary>
            /// The target type is a ValueType, so it shares the value-type converter.
            /// </summary>
            [JsonProperty("targetType"), JsonConverter(typeof(ValueTypeConverter))]
            public ValueType TargetType { get; set; }
            /// <summary>
            /// Grouping elements find this logic by this name, together with category and target
            /// type, so it has to match their coreLogics entries.
            /// </summary>
            [JsonProperty("functionName")]
            public string FunctionName { get; set; }
            [JsonProperty("isDefault")]
            public bool IsDefault { get; set; }
            [JsonProperty("isInternal")]
            public bool IsInternal { get; set; }
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            /// <summary>
            /// Seed iterates this list, so each preset entry needs a parameters array, even an
            /// empty one.
            /// </summary>
            [JsonProperty("parameters")]
            public List<PresetLogicParameter> Parameters { get; set; }
        }

        // 定義済み単純グルーピングロジックのマッピング先定義クラス
        private class SimpleGroupingLogicElementParameterMappingTarget
        {
            /// <summary>
            /// The key may start in lower case, because the converter upper-cases the first letter
            /// before matching.
            /// </summary>
            [JsonProperty("logicType"), JsonConverter(typeof(GroupingLogicTypeConverter))]
            public GroupingLogicType LogicType { get; set; }
            [JsonProperty("parameterName")]
            public string ParameterName { get; set; }
        }

        // 定義済みグルーピングロジックパラメータ定義クラス
        private class SimpleGroupingLogicElementParameter
        {
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }
            [JsonProperty("valueType"), JsonConverter(typeof(ValueTypeConverter))]
            public ValueType ValueType { get; set; }
            /// <summary>
            /// Passed as the display order of the SimpleGroupingLogicParameter.
            /// </summary>
            [JsonProperty("displayOrder")]
            public int DisplayOrder { get; set; }
            [JsonProperty("defaultValue")]
            public string DefaultValue { get; set; }
            /// <summary>
            /// Seed iterates this list, so each parameter needs a mappingTarget array.
            /// </summary>
            [JsonProperty("mappingTarget")]
            public List<SimpleGroupingLogicElementParameterMappingTarget> MappingTarget { get; set; }
        }

        // 定義済みグルーピングロジックのコアロジック定義クラス
        private class SimpleGroupingLogicCoreLogics
        {
            /// <summary>
            /// Both sort names must match functionName values of Sort-category presets with the
            /// element's target type.
            /// </summary>
            [JsonProperty("sortForFirstModel")]
            public string SortForFirstModel { get; set; }
            [JsonProperty("sortForSecondModel")]
            public string SortForSecondModel { get; set; }
            /// <summary>
            /// Grouping and compare must match functionName values of Compare-category presets.
            /// </summary>
            [JsonProperty("grouping")]
            public string Grouping { get; set; }
            [JsonProperty("compare")]
            public string Compare { get; set; }
        }

        // 定義済み単純グルーピングロジック定義クラス
        private class SimpleGroupingLogicElement
        {
            /// <summary>
            /// Used both to filter the four core logic lookups and as the target type of the new
            /// SimpleGroupingLogic.
            /// </summary>
            [JsonProperty("targetType"), JsonConverter(typeof(ValueTypeConverter))]
            public ValueType TargetType { get; set; }
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            [JsonProperty("parameters")]
            public List<SimpleGroupingLogicElementParameter> Parameters { get; set; }
            /// <summary>
            /// All four names must be present, because the lookups compare each one against saved
            /// logics.
            /// </summary>
            [JsonProperty("coreLogics")]
            public SimpleGroupingLogicCoreLogics CoreLogics { get; set; }

        }

    }
}
