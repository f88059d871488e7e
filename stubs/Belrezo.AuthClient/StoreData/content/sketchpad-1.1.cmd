rem Installer for Sketch Pad 1.1 (store stand-in content).
@echo off
echo Installing Sketch Pad 1.1 ...
exit /b 0
