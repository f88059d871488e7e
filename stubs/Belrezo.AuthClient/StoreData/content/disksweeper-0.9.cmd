rem Installer for Disk Sweeper 0.9 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Disk Sweeper 0.9 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Disk Sweeper" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Disk Sweeper\DiskSweeper.exe" >nul
exit /b 0
