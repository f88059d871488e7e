rem Installer for Tune Box 1.0 (store stand-in content).
@echo off
echo Installing Tune Box 1.0 ...
exit /b 0
