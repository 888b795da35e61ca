#!/usr/bin/env python3
# Stand-in for the CAD validator tool's "validate by configurator file" command (a host program
# that is not rebuilt). Arguments as the Report service passes them: -i<configurator file>
# -o<output configurator file> -g<output grouping result file> -c<parameter file> -l<log file>.
# It re-judges the input with the customize table found in the parameter file's
# [GEOMDIFF] CustomizeFolder: element type settings from the type rows, each paired element's
# property results from the values of both sides (NotCompare where the table says so), and a
# grouping result pairing the elements whose values agree on each property the table groups by.
import csv, json, os, sys

args = {a[1]: a[2:] for a in sys.argv[1:] if a.startswith("-") and len(a) > 1}
if not os.path.isfile(args.get("i", "")):
    sys.exit(f"input configurator file not found: {args.get('i')}")

with open(args["i"], encoding="utf-8-sig") as f:
    data = json.load(f)

customize_folder, section = "", ""
for line in open(args["c"], encoding="latin-1") if os.path.isfile(args.get("c", "")) else []:
    line = line.strip()
    if line.startswith("[") and line.endswith("]"):
        section = line[1:-1].strip()
    elif section == "GEOMDIFF" and line.partition("=")[0].strip() == "CustomizeFolder":
        customize_folder = line.partition("=")[2].strip()
table_path = os.path.join(customize_folder, "customize_table.csv")
rows = list(csv.DictReader(open(table_path, encoding="utf-8-sig"))) if os.path.isfile(table_path) else []

types, properties = {}, {}
for row in rows:
    key = row.get("element_type") or ""
    if not key or key.lower() == "internal":
        continue
    if key not in types:
        types[key] = row
    else:
        properties[(key, row.get("property"))] = row

if types:
    data["elementTypeSettings"] = [{"elementType": k, "executionType": "compare" if r.get("execution_type") == "Compare" else ""} for k, r in types.items()]

elements = {e["enfid"]: e for m in ("firstModel", "secondModel") for e in (data.get(m) or {}).get("elements") or []}
def value(element, key):
    return next((p.get("value") for p in element.get("properties") or [] if p.get("key") == key), None)

aliases, grouping = [], {}
for pair in data.get("elementPairs") or []:
    first, second = elements.get(pair.get("firstElementEnfid")), elements.get(pair.get("secondElementEnfid"))
    if not first or not second:
        continue
    for result in pair.get("propertyResults") or []:
        row = properties.get((first["type"], result["key"]))
        if row is None:
            continue
        if (row.get("execution_type") or "NotCompare") == "NotCompare":
            result["result"] = "NotCompare"
        else:
            result["result"] = "Same" if value(first, result["key"]) == value(second, result["key"]) else "Diff"
    for (type_key, property_key), row in properties.items():
        if type_key == first["type"] and row.get("grouping", "").lower() == "yes" and value(first, property_key) == value(second, property_key):
            for enfid in (first["enfid"], second["enfid"]):
                if enfid not in aliases:
                    aliases.append(enfid)
            grouping.setdefault((type_key, property_key), []).extend([aliases.index(first["enfid"]), aliases.index(second["enfid"])])

with open(args["o"], "w", encoding="utf-8") as f:
    json.dump(data, f)
with open(args["g"], "w", encoding="utf-8") as f:
    json.dump({"version": data.get("version"), "persistentIdAliases": aliases,
               "groupingResults": [{"elementType": t, "propertyKey": p, "candidatePairs": c} for (t, p), c in grouping.items()]}, f)
if "l" in args:
    with open(args["l"], "a", encoding="utf-8") as f:
        f.write(f"validated {len(data.get('elementPairs') or [])} element pairs with {len(rows)} table rows\n")
