# Stand-in for the portal's own CreateOfflineInstaller.ps1, which ships with the portal's installation
# files. It downloads and installs nothing: it creates the empty OfflineCpex folder that the installer
# looks for as offline media, and reports through the lines that PowershellService reads.
param([string] $installationFilesPath)

Write-Output '%progress%=0'
$folder = New-Item -ItemType Directory -Force -Path (Join-Path $installationFilesPath 'OfflineCpex')
Write-Output "Created $($folder.FullName)"
Write-Output '%progress%=100'
