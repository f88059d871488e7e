rem Installer for Task Ledger 3.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Task Ledger 3.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Task Ledger" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Task Ledger\TaskLedger.exe" >nul
rem Registers the uninstall entry the client looks for: it removes the folder and the entry.
set "app=%LOCALAPPDATA%\Avenue Apps\Task Ledger"
set "key=HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\Avenue Task Ledger"
reg add "%key%" /v InstallLocation /d "%app%" /f >nul
reg add "%key%" /v UninstallString /d "cmd.exe /c rd /s /q \"%app%\" & reg delete \"%key%\" /f" /f >nul
exit /b 0
