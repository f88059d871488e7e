rem Installer for Night Harbor 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Night Harbor 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Night Harbor" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Night Harbor\NightHarbor.exe" >nul
exit /b 0
