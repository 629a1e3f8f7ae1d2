#!/usr/bin/env bash
# VSAnalyzerHandler's compile step lower-cases the paths of its references (Windows file systems
# ignore case); lower-case links let it find Mono's GAC assemblies. Needs to write /usr/lib/mono/gac.
cd /usr/lib/mono/gac
for f in */*/*.dll; do
	l=$(echo "$f" | tr A-Z a-z)
	[ -e "$l" ] || { mkdir -p "${l%/*}" && ln -s "/usr/lib/mono/gac/$f" "$l"; }
done
