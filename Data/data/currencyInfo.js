var currencyInfo = {
	"1":{code:"USD",name:"US Dollar",exRate:"1.0"},
	"2":{code:"EUR",name:"Euro",exRate:"0.9"},
	"3":{code:"GBP",name:"Pound",exRate:"0.8"}
};