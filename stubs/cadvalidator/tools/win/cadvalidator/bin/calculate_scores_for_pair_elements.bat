#!/usr/bin/env python3
# Stand-in for the CAD validator tool's "calculate scores for pair elements" command (a host
# program that is not rebuilt). Arguments as the Report service passes them: -i<property list>
# [-e<element map file>] -o<scores file> -c<parameter file> -l<log file>.
# For each property pair of the list it writes a score: none for a property without a mapping
# logic; for numbers the ratio of the smaller to the larger value; for other values 1 when both
# sides are equal and 0 otherwise.
import json, os, sys

args = {a[1]: a[2:] for a in sys.argv[1:] if a.startswith("-") and len(a) > 1}
if not os.path.isfile(args.get("i", "")):
    sys.exit(f"property list not found: {args.get('i')}")

with open(args["i"], encoding="utf-8-sig") as f:
    properties = json.load(f)

def score(p):
    first, second = p.get("firstValue"), p.get("secondValue")
    if first is None or second is None:
        return 0.0
    if p.get("valueType") in ("Integer", "Real"):
        a, b = abs(float(first)), abs(float(second))
        return 1.0 if a == b else min(a, b) / max(a, b)
    return 1.0 if first == second else 0.0

scores = [{"propertyKey": p["key"], "score": score(p) if p.get("isEnabled") else None, "isCalculated": bool(p.get("isEnabled"))}
          for p in properties]
with open(args["o"], "w", encoding="utf-8") as f:
    json.dump(scores, f)
if "l" in args:
    with open(args["l"], "a", encoding="utf-8") as f:
        f.write(f"scored {sum(s['isCalculated'] for s in scores)} of {len(scores)} properties\n")
