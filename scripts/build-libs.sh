#!/bin/bash
# Builds Site/bin: NPOI 2.4.1 (net45, with SharpZipLib) from NuGet, and the two library stand-ins
# (stubs/DevExpress -> DevExpress.Web.v14.2.dll, stubs/AjaxControlToolkit -> AjaxControlToolkit.dll).
set -e
cd "$(dirname "$0")/.."
BIN=Site/bin
PKG=${NUGET_PACKAGES:-$HOME/.nuget/packages}
mkdir -p "$BIN"
if [ ! -f "$BIN/NPOI.dll" ] || [ ! -f "$BIN/ICSharpCode.SharpZipLib.dll" ]; then
  TMP=$(mktemp -d)
  printf '<Project Sdk="Microsoft.NET.Sdk"><PropertyGroup><TargetFramework>net45</TargetFramework></PropertyGroup><ItemGroup><PackageReference Include="NPOI" Version="2.4.1" /></ItemGroup></Project>' > "$TMP/libs.csproj"
  dotnet restore "$TMP/libs.csproj" --packages "$PKG" -v q >/dev/null
  rm -rf "$TMP"
  cp "$PKG"/npoi/2.4.1/lib/net45/*.dll "$BIN/"
  cp "$PKG"/sharpziplib/*/lib/net45/ICSharpCode.SharpZipLib.dll "$BIN/"
fi
newer() { [ ! -f "$1" ] || [ -n "$(find "${@:2}" -newer "$1" -print -quit)" ]; }
if newer "$BIN/DevExpress.Web.v14.2.dll" stubs/DevExpress "$BIN/NPOI.dll"; then
  mcs -nologo -target:library -out:"$BIN/DevExpress.Web.v14.2.dll" -r:System.Web.dll -r:System.Web.Extensions.dll -r:System.Data.dll \
    -r:System.Drawing.dll -r:"$BIN/NPOI.dll" -r:"$BIN/NPOI.OOXML.dll" -r:"$BIN/NPOI.OpenXml4Net.dll" stubs/DevExpress/*.cs
fi
if newer "$BIN/AjaxControlToolkit.dll" stubs/AjaxControlToolkit; then
  mcs -nologo -target:library -out:"$BIN/AjaxControlToolkit.dll" -r:System.Web.dll stubs/AjaxControlToolkit/*.cs
fi
