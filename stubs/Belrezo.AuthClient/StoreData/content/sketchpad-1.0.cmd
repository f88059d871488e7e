rem Installer for Sketch Pad 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Sketch Pad 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Sketch Pad" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Sketch Pad\SketchPad.exe" >nul
rem Registers the uninstall entry the client looks for: it removes the folder and the entry.
set "app=%LOCALAPPDATA%\Avenue Apps\Sketch Pad"
set "key=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\Avenue Sketch Pad"
reg add "%key%" /v InstallLocation /d "%app%" /f >nul
reg add "%key%" /v UninstallString /d "cmd.exe /c rd /s /q \"%app%\" & reg delete \"%key%\" /f" /f >nul
exit /b 0
