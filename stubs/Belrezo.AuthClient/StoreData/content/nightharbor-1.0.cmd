rem Installer for Night Harbor 1.0 (store stand-in content).
@echo off
echo Installing Night Harbor 1.0 ...
exit /b 0
