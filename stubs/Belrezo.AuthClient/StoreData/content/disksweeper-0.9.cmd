rem Installer for Disk Sweeper 0.9 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Disk Sweeper 0.9 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Disk Sweeper" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Disk Sweeper\DiskSweeper.exe" >nul
rem Registers the uninstall entry the client looks for: it removes the folder and the entry.
set "app=%LOCALAPPDATA%\Avenue Apps\Disk Sweeper"
set "key=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\Avenue Disk Sweeper"
reg add "%key%" /v InstallLocation /d "%app%" /f >nul
reg add "%key%" /v UninstallString /d "cmd.exe /c rd /s /q \"%app%\" & reg delete \"%key%\" /f" /f >nul
exit /b 0
