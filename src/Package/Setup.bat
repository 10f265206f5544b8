@echo off
cd /d "%~dp0"
WiFiAPServiceInstaller.exe --setup
