rem Installer for Task Ledger 2.0 (store stand-in content).
@echo off
echo Installing Task Ledger 2.0 ...
exit /b 0
