rem Installer for Task Ledger 2.1 (store stand-in content).
@echo off
echo Installing Task Ledger 2.1 ...
exit /b 0
