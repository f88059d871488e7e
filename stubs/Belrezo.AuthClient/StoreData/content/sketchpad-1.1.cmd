rem Installer for Sketch Pad 1.1 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Sketch Pad 1.1 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Sketch Pad" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Sketch Pad\SketchPad.exe" >nul
exit /b 0
