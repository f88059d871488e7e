rem Installer for Word Garden 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Word Garden 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Word Garden" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Word Garden\WordGarden.exe" >nul
exit /b 0
