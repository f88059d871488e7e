rem Installer for Orbit Atlas 1.0 (store stand-in content).
@echo off
echo Installing Orbit Atlas 1.0 ...
exit /b 0
