rem Installer for Word Garden 1.0 (store stand-in content).
@echo off
echo Installing Word Garden 1.0 ...
exit /b 0
