rem Client update package (store stand-in content): a stand-in installer for the desktop client.
@echo off
echo Updating the store client to 2.0 ...
exit /b 0
