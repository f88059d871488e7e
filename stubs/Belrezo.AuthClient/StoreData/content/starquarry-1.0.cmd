rem Installer for Star Quarry 1.0 (store stand-in content).
@echo off
echo Installing Star Quarry 1.0 ...
exit /b 0
