# make test: builds everything, starts the site with what it needs, runs the tests, stops it all.
# make start: builds and starts the site for use at http://127.0.0.1:8080/ (make stop ends it).
.PHONY: build test start stop

build:
	bash scripts/build.sh

test: build
	bash scripts/start.sh
	cd tests/Site.Tests && dotnet test -nologo -v q --logger "console;verbosity=normal"; rc=$$?; cd ../.. && bash scripts/stop.sh; exit $$rc

start: build
	bash scripts/start.sh

stop:
	bash scripts/stop.sh
