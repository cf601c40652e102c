# Stand-in for the portal's own InstallCMPortal.ps1, which ships with the portal's installation files.
# It installs nothing: it takes the wizard's settings and reports through the lines that
# PowershellService reads.
param([Parameter(ValueFromRemainingArguments = $true)] $Settings)

Write-Output '%progress%=0'
# The settings come as name and value pairs. Only the names are written, as passwords are among the values.
$names = for ($i = 0; $i -lt $Settings.Count; $i += 2) { "$($Settings[$i])".Trim('-', ':') }
Write-Output "Settings received: $($names -join ', ')"
Write-Output 'The portal was not installed: this is a stand-in script.'
Write-Output '%progress%=100'
