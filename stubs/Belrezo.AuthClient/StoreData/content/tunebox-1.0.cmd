rem Installer for Tune Box 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Tune Box 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Tune Box" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Tune Box\TuneBox.exe" >nul
exit /b 0
