rem Installer for Orbit Atlas 1.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Orbit Atlas 1.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Orbit Atlas" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Orbit Atlas\OrbitAtlas.exe" >nul
rem Registers the uninstall entry the client looks for: it removes the folder and the entry.
set "app=%LOCALAPPDATA%\Avenue Apps\Orbit Atlas"
set "key=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\Avenue Orbit Atlas"
reg add "%key%" /v InstallLocation /d "%app%" /f >nul
reg add "%key%" /v UninstallString /d "cmd.exe /c rd /s /q \"%app%\" & reg delete \"%key%\" /f" /f >nul
exit /b 0
