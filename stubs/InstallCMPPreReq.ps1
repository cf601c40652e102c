# Stand-in for the portal's own InstallCMPPreReq.ps1, which ships with the portal's installation files.
# It installs nothing: it only reports through the lines that PowershellService reads.
Write-Output '%progress%=0'
Write-Output 'No prerequisite was installed: this is a stand-in script.'
Write-Output '%progress%=100'
