rem Installer for Disk Sweeper 0.9 (store stand-in content).
@echo off
echo Installing Disk Sweeper 0.9 ...
exit /b 0
