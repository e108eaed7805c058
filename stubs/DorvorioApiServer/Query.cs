// Stand-in for the Dorvorio cloud API (the server the program's API client talks to), written from this project's calls.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace DorvorioApiServer
{
    /// <summary>
    /// Evaluates the client's query parameters (LogicalOperator, PropertyName,
    /// ComparisonOperator, Value, SubQuery) against a stored document. Terms are combined left
    /// to right with their logical operator; a term without a property name but with a
    /// sub-query is a group; RANGE/BETWEEN requires every sub-term to hold. The filter editor's
    /// groups (LogicalOperator PRIMITIVE, ARRAY_CONTAINS or JOIN, named by the attribute) hold
    /// sub-terms on the document's FilterValues; a JOIN's on the object (or any object of the
    /// list) under that attribute.
    /// </summary>
    public static class Query
    {
        /// <summary>Whether a document matches a list of query terms (an empty list matches all).</summary>
        public static bool Matches(JsonObject item, JsonArray terms)
        {
            bool? result = null;
            foreach (var node in terms ?? new JsonArray())
            {
                if (node is not JsonObject term)
                {
                    continue;
                }

                var value = MatchesTerm(item, term);
                var or = string.Equals(Str(term, "LogicalOperator"), "or", StringComparison.OrdinalIgnoreCase);
                result = result == null ? value : or ? result.Value || value : result.Value && value;
            }

            return result ?? true;
        }

        private static bool MatchesTerm(JsonObject item, JsonObject term)
        {
            var property = Str(term, "PropertyName");
            var op = (Str(term, "ComparisonOperator") ?? "=").Trim().ToUpperInvariant();
            var sub = Store.Get(term, "SubQuery") as JsonArray;
            var group = (Str(term, "LogicalOperator") ?? string.Empty).ToUpperInvariant();
            if (sub != null && sub.Count > 0 && group is "PRIMITIVE" or "ARRAY_CONTAINS" or "JOIN")
            {
                var values = Store.Get(item, "FilterValues") as JsonObject ?? item;
                var scope = group == "JOIN" ? Store.Get(values, property) : values;
                return scope is JsonArray list ? list.OfType<JsonObject>().Any(o => Matches(o, sub)) : scope is JsonObject o && Matches(o, sub);
            }

            if (sub != null && sub.Count > 0)
            {
                if (op == "RANGE" || op == "BETWEEN")
                {
                    return sub.OfType<JsonObject>().All(s => MatchesTerm(item, WithProperty(s, property)));
                }

                if (string.IsNullOrEmpty(property))
                {
                    return Matches(item, sub);
                }
            }

            return Compare(Store.Get(item, property), op, Store.Get(term, "Value"));
        }

        private static JsonObject WithProperty(JsonObject term, string property)
        {
            if (!string.IsNullOrEmpty(Str(term, "PropertyName")) || string.IsNullOrEmpty(property))
            {
                return term;
            }

            var copy = (JsonObject)term.DeepClone();
            copy["PropertyName"] = property;
            return copy;
        }

        private static bool Compare(JsonNode actual, string op, JsonNode expected)
        {
            if (actual is JsonArray list && op is "=" or "==" or "!=" or "<>")
            {
                var contains = list.Any(element => Equal(element, expected));
                return op is "=" or "==" ? contains : !contains;
            }

            switch (op)
            {
                case "=":
                case "==":
                    return Equal(actual, expected);
                case "!=":
                case "<>":
                    return !Equal(actual, expected);
                case ">":
                    return Order(actual, expected) is > 0;
                case ">=":
                    return Order(actual, expected) is >= 0;
                case "<":
                    return Order(actual, expected) is < 0;
                case "<=":
                    return Order(actual, expected) is <= 0;
                case "LIKE":
                case "CONTAINS":
                    return actual != null && expected != null &&
                           Text(actual).IndexOf(Text(expected).Trim('%'), StringComparison.OrdinalIgnoreCase) >= 0;
                case "IN":
                    return expected is JsonArray options && options.Any(o => Equal(actual, o));
                default:
                    throw new ArgumentException($"Unknown comparison operator '{op}'.");
            }
        }

        private static bool Equal(JsonNode a, JsonNode b)
        {
            if (a == null || b == null)
            {
                return a == null && (b == null || Text(b).Length == 0);
            }

            if (TryNumber(a, out var x) && TryNumber(b, out var y))
            {
                return x == y;
            }

            return string.Equals(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }

        private static int? Order(JsonNode a, JsonNode b)
        {
            if (a == null || b == null)
            {
                return null;
            }

            if (TryNumber(a, out var x) && TryNumber(b, out var y))
            {
                return x.CompareTo(y);
            }

            if (DateTime.TryParse(Text(a), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d1) &&
                DateTime.TryParse(Text(b), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d2))
            {
                return d1.CompareTo(d2);
            }

            return string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryNumber(JsonNode node, out double value)
        {
            value = 0;
            return node is JsonValue && double.TryParse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static string Text(JsonNode node)
        {
            return node is JsonValue v && v.TryGetValue(out string s) ? s : node?.ToJsonString().Trim('"') ?? string.Empty;
        }

        private static string Str(JsonObject term, string name)
        {
            return Store.GetString(term, name);
        }
    }
}
