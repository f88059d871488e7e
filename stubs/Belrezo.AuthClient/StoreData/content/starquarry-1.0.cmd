rem Installer for Star Quarry 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Star Quarry 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Star Quarry" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Star Quarry\StarQuarry.exe" >nul
exit /b 0
