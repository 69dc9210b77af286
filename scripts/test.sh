#!/usr/bin/env bash
# Builds everything, starts the site (scripts/start-site.sh) and runs the xunit tests under Mono.
set -e
raiz=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$raiz/ProyectoCalidad.sln" -nologo -v q
bash "$raiz/scripts/start-site.sh"
paquetes=${NUGET_PACKAGES:-$HOME/.nuget/packages}
cd "$raiz/tests/ProyectoCalidad.Tests/bin"
MONO_IOMAP=all mono "$paquetes/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" ProyectoCalidad.Tests.dll -noshadow -parallel none
