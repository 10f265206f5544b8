@echo off
cd /d "%~dp0"
WiFiAPServiceInstaller.exe --start
