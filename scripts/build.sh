#!/usr/bin/env bash
# Builds what the site needs: NuGet and npm packages, the stand-ins (SQL Server, Zoho,
# DevExpress, AjaxControlToolkit) and Site/bin/.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
dotnet build stubs/SqlServer -c Release -o stubs/SqlServer/out -v q -nologo
dotnet build stubs/Zoho -c Release -o stubs/Zoho/out -v q -nologo
bash scripts/build-libs.sh
(cd Site/lib && npm install --no-audit --no-fund --silent)
