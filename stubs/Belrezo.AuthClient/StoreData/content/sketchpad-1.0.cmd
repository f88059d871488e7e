rem Installer for Sketch Pad 1.0 (store stand-in content).
@echo off
echo Installing Sketch Pad 1.0 ...
exit /b 0
