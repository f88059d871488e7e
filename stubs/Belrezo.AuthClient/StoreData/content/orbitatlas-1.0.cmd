rem Installer for Orbit Atlas 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Orbit Atlas 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Orbit Atlas" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Orbit Atlas\OrbitAtlas.exe" >nul
exit /b 0
