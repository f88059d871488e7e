rem Installer for Task Ledger 3.0 (store stand-in content): installs a copy of Notepad as the app.
@echo off
echo Installing Task Ledger 3.0 ...
mkdir "%LOCALAPPDATA%\Avenue Apps\Task Ledger" 2>nul
copy /y "%SystemRoot%\System32\notepad.exe" "%LOCALAPPDATA%\Avenue Apps\Task Ledger\TaskLedger.exe" >nul
exit /b 0
